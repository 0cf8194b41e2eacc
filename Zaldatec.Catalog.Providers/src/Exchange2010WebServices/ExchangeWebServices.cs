using System;
using System.Net;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Exchange Web Services proxy, written by hand in the shape wsdl.exe gives Microsoft's Services.wsdl: only the
// operations, types, members and enum values the providers use (SOAP 1.1, document/literal, bare).
// Types and members keep their generated names and the schema's order, so that the EWS 2007 proxy
// (namespace Zaldatec.Catalog.Providers.ExchangeWebServices) can be made from this same source where the names match.
// The project file compiles a copy in that namespace with EWS2007 defined: the #if EWS2007 parts are the 2007 proxy's own.
namespace Zaldatec.Catalog.Providers.Exchange2010WebServices
{
    internal static class EwsNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    #region Binding

    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = EwsNamespaces.Messages)]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        public ExchangeImpersonationType ExchangeImpersonation;

        public RequestServerVersion RequestServerVersionValue;

        // A sync stopped by Thread.Abort while it waits for a response would keep that request's connection, one of
        // the few to the server, for good, and the other profiles' requests to the server would wait for it.
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return base.GetWebResponse(request);
            }
            catch (Exception) when ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
            {
                request.Abort();
                throw;
            }
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/FindItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindItemResponse", Namespace = EwsNamespaces.Messages)]
        public FindItemResponseType FindItem([XmlElement("FindItem", Namespace = EwsNamespaces.Messages)] FindItemType FindItem1)
        {
            return (FindItemResponseType)Invoke("FindItem", new object[] { FindItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/GetItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetItemResponse", Namespace = EwsNamespaces.Messages)]
        public GetItemResponseType GetItem([XmlElement("GetItem", Namespace = EwsNamespaces.Messages)] GetItemType GetItem1)
        {
            return (GetItemResponseType)Invoke("GetItem", new object[] { GetItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/SyncFolderItems", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("SyncFolderItemsResponse", Namespace = EwsNamespaces.Messages)]
        public SyncFolderItemsResponseType SyncFolderItems([XmlElement("SyncFolderItems", Namespace = EwsNamespaces.Messages)] SyncFolderItemsType SyncFolderItems1)
        {
            return (SyncFolderItemsResponseType)Invoke("SyncFolderItems", new object[] { SyncFolderItems1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/Subscribe", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("SubscribeResponse", Namespace = EwsNamespaces.Messages)]
        public SubscribeResponseType Subscribe([XmlElement("Subscribe", Namespace = EwsNamespaces.Messages)] SubscribeType Subscribe1)
        {
            return (SubscribeResponseType)Invoke("Subscribe", new object[] { Subscribe1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/Unsubscribe", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("UnsubscribeResponse", Namespace = EwsNamespaces.Messages)]
        public UnsubscribeResponseType Unsubscribe([XmlElement("Unsubscribe", Namespace = EwsNamespaces.Messages)] UnsubscribeType Unsubscribe1)
        {
            return (UnsubscribeResponseType)Invoke("Unsubscribe", new object[] { Unsubscribe1 })[0];
        }
#if EWS2007

        [SoapHeader("ExchangeImpersonation")]
        [SoapDocumentMethod(EwsNamespaces.Messages + "/GetEvents", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetEventsResponse", Namespace = EwsNamespaces.Messages)]
        public GetEventsResponseType GetEvents([XmlElement("GetEvents", Namespace = EwsNamespaces.Messages)] GetEventsType GetEvents1)
        {
            return (GetEventsResponseType)Invoke("GetEvents", new object[] { GetEvents1 })[0];
        }
#endif
    }

    #endregion

    #region SOAP headers

    [XmlType(Namespace = EwsNamespaces.Types)]
    [XmlRoot("ExchangeImpersonation", Namespace = EwsNamespaces.Types, IsNullable = false)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ConnectingSIDType
    {
#if EWS2007
        public string PrimarySmtpAddress;
#else
        [XmlElement("PrimarySmtpAddress", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
#endif
    }

    [XmlType(Namespace = EwsNamespaces.Types, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        PrimarySmtpAddress,
    }

    [XmlType(AnonymousType = true, Namespace = EwsNamespaces.Types)]
    [XmlRoot(Namespace = EwsNamespaces.Types, IsNullable = false)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute]
        public ExchangeVersionType Version;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ExchangeVersionType
    {
        Exchange2010,
    }

    #endregion

    #region Requests

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemType
    {
        public ItemResponseShapeType ItemShape;

        [XmlElement("CalendarView")]
        public CalendarViewType Item;

        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNamespaces.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;

        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetItemType
    {
        public ItemResponseShapeType ItemShape;

        [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = EwsNamespaces.Types, IsNullable = false)]
        public BaseItemIdType[] ItemIds;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SyncFolderItemsType
    {
        public ItemResponseShapeType ItemShape;

        public TargetFolderIdType SyncFolderId;

        public string SyncState;

        [XmlArrayItem("ItemId", Namespace = EwsNamespaces.Types, IsNullable = false)]
        public ItemIdType[] Ignore;

        public int MaxChangesReturned;

        public SyncFolderItemsScopeType SyncScope;

        [XmlIgnore]
        public bool SyncScopeSpecified;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SubscribeType
    {
        [XmlElement("PullSubscriptionRequest")]
        public PullSubscriptionRequestType Item;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class UnsubscribeType
    {
        public string SubscriptionId;
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetEventsType
    {
        public string SubscriptionId;

        public string Watermark;
    }
#endif

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;

        [XmlArrayItem("FieldURI", typeof(PathToUnindexedFieldType), IsNullable = false)]
#if EWS2007
        [XmlArrayItem("ExtendedFieldURI", typeof(PathToExtendedFieldType), IsNullable = false)]
#endif
        public BasePathToElementType[] AdditionalProperties;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public abstract class BasePathToElementType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class PathToUnindexedFieldType : BasePathToElementType
    {
        [XmlAttribute]
        public UnindexedFieldURIType FieldURI;
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class PathToExtendedFieldType : BasePathToElementType
    {
        [XmlAttribute]
        public string PropertyTag;

        [XmlAttribute]
        public MapiPropertyTypeType PropertyType;
    }
#endif

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarViewType
    {
        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public EmailAddressType Mailbox;

        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class TargetFolderIdType
    {
        [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType))]
        public BaseFolderIdType Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class EmailAddressType
    {
        public string EmailAddress;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class PullSubscriptionRequestType
    {
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), IsNullable = false)]
        public BaseFolderIdType[] FolderIds;

        [XmlArrayItem("EventType", IsNullable = false)]
        public NotificationEventTypeType[] EventTypes;

        public int Timeout;
    }

    #endregion

    #region Responses

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class BaseResponseMessageType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SyncFolderItemsResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SubscribeResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class UnsubscribeResponseType : BaseResponseMessageType
    {
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetEventsResponseType : BaseResponseMessageType
    {
    }
#endif

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        [XmlElement("GetItemResponseMessage", typeof(ItemInfoResponseMessageType))]
        [XmlElement("SubscribeResponseMessage", typeof(SubscribeResponseMessageType))]
        [XmlElement("SyncFolderItemsResponseMessage", typeof(SyncFolderItemsResponseMessageType))]
        [XmlElement("UnsubscribeResponseMessage", typeof(ResponseMessageType))]
#if EWS2007
        [XmlElement("GetEventsResponseMessage", typeof(GetEventsResponseMessageType))]
#endif
        public ResponseMessageType[] Items;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ItemInfoResponseMessageType : ResponseMessageType
    {
        public ArrayOfRealItemsType Items;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SyncFolderItemsResponseMessageType : ResponseMessageType
    {
        public string SyncState;

        public bool IncludesLastItemInRange;

        [XmlIgnore]
        public bool IncludesLastItemInRangeSpecified;

        public SyncFolderItemsChangesType Changes;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class SubscribeResponseMessageType : ResponseMessageType
    {
        public string SubscriptionId;

        public string Watermark;
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetEventsResponseMessageType : ResponseMessageType
    {
        public NotificationType Notification;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class NotificationType
    {
        public string SubscriptionId;

        [XmlElement("CopiedEvent", typeof(BaseNotificationEventType))]
        [XmlElement("CreatedEvent", typeof(BaseNotificationEventType))]
        [XmlElement("DeletedEvent", typeof(BaseNotificationEventType))]
        [XmlElement("ModifiedEvent", typeof(BaseNotificationEventType))]
        [XmlElement("MovedEvent", typeof(BaseNotificationEventType))]
        [XmlElement("NewMailEvent", typeof(BaseNotificationEventType))]
        [XmlElement("StatusEvent", typeof(BaseNotificationEventType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public BaseNotificationEventType[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class BaseNotificationEventType
    {
        public string Watermark;
    }
#endif

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("Item", typeof(ItemType))]
        public ItemType[] Items;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SyncFolderItemsChangesType
    {
        [XmlElement("Create", typeof(SyncFolderItemsCreateOrUpdateType))]
        [XmlElement("Update", typeof(SyncFolderItemsCreateOrUpdateType))]
        [XmlElement("Delete", typeof(SyncFolderItemsDeleteType))]
        [XmlElement("ReadFlagChange", typeof(SyncFolderItemsReadFlagType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SyncFolderItemsCreateOrUpdateType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("Item", typeof(ItemType))]
        public ItemType Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SyncFolderItemsDeleteType
    {
        public ItemIdType ItemId;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SyncFolderItemsReadFlagType
    {
    }

    #endregion

    #region Items

    [XmlType(Namespace = EwsNamespaces.Types)]
    public abstract class BaseItemIdType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemIdType : BaseItemIdType
    {
        [XmlAttribute]
        public string Id;

        [XmlAttribute]
        public string ChangeKey;
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemType
    {
        public ItemIdType ItemId;

        public string Subject;

        public SensitivityChoicesType Sensitivity;

        [XmlIgnore]
        public bool SensitivitySpecified;

        public BodyType Body;

        public ImportanceChoicesType Importance;

        public DateTime DateTimeCreated;

        [XmlIgnore]
        public bool DateTimeCreatedSpecified;

        public DateTime LastModifiedTime;

        [XmlIgnore]
        public bool LastModifiedTimeSpecified;
#if EWS2007

        [XmlElement("ExtendedProperty")]
        public ExtendedPropertyType[] ExtendedProperty;
#endif
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarItemType : ItemType
    {
        public string UID;

        public DateTime Start;

        [XmlIgnore]
        public bool StartSpecified;

        public DateTime End;

        [XmlIgnore]
        public bool EndSpecified;

        public LegacyFreeBusyType LegacyFreeBusyStatus;

        [XmlIgnore]
        public bool LegacyFreeBusyStatusSpecified;

        public string Location;

        [XmlElement("CalendarItemType")]
        public CalendarItemTypeType CalendarItemType1;
#if EWS2007

        public bool IsRecurring;

        public SingleRecipientType Organizer;

        [XmlArrayItem("Attendee", IsNullable = false)]
        public AttendeeType[] RequiredAttendees;

        public int AppointmentSequenceNumber;
#endif
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ExtendedPropertyType
    {
        [XmlElement("Value", typeof(string))]
        public object Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SingleRecipientType
    {
        [XmlElement("Mailbox")]
        public EmailAddressType Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class AttendeeType
    {
        public EmailAddressType Mailbox;
    }
#endif

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class BodyType
    {
        [XmlAttribute("BodyType")]
        public BodyTypeType BodyType1;

        [XmlText]
        public string Value;
    }

    #endregion

    #region Enumerations

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
#if EWS2007
        AllProperties,
#endif
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum UnindexedFieldURIType
    {
        [XmlEnum("item:Subject")]
        itemSubject,

        [XmlEnum("item:Sensitivity")]
        itemSensitivity,

        [XmlEnum("item:Body")]
        itemBody,

        [XmlEnum("item:HasAttachments")]
        itemHasAttachments,

        [XmlEnum("item:Importance")]
        itemImportance,

        [XmlEnum("item:LastModifiedTime")]
        itemLastModifiedTime,

        [XmlEnum("calendar:Start")]
        calendarStart,

        [XmlEnum("calendar:End")]
        calendarEnd,

        [XmlEnum("calendar:LegacyFreeBusyStatus")]
        calendarLegacyFreeBusyStatus,

        [XmlEnum("calendar:Location")]
        calendarLocation,

        [XmlEnum("calendar:CalendarItemType")]
        calendarCalendarItemType,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DistinguishedFolderIdNameType
    {
        calendar,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum SyncFolderItemsScopeType
    {
        NormalAndAssociatedItems,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum NotificationEventTypeType
    {
        CreatedEvent,
        DeletedEvent,
        ModifiedEvent,
        MovedEvent,
    }

    [XmlType(Namespace = EwsNamespaces.Types, IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        CopiedEvent,
        CreatedEvent,
        DeletedEvent,
        ModifiedEvent,
        MovedEvent,
        NewMailEvent,
        StatusEvent,
    }

    [XmlType(Namespace = EwsNamespaces.Types, IncludeInSchema = false)]
    public enum ItemsChoiceType2
    {
        Create,
        Update,
        Delete,
        ReadFlagChange,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum SensitivityChoicesType
    {
        Normal,
        Personal,
        Private,
        Confidential,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ImportanceChoicesType
    {
        Low,
        Normal,
        High,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum BodyTypeType
    {
        HTML,
        Text,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum LegacyFreeBusyType
    {
        Free,
        Tentative,
        Busy,
        OOF,
        NoData,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum CalendarItemTypeType
    {
        Single,
        Occurrence,
        Exception,
        RecurringMaster,
    }
#if EWS2007

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum MapiPropertyTypeType
    {
        SystemTime,
    }
#endif

    #endregion
}
