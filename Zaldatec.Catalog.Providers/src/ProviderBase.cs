/*
 * Common base for catalog and calendar providers. It keeps the settings and the optional auditing
 * object, and reads the authentication method, user name and password from the settings once at
 * construction. The catalog, calendar and subscription methods are virtual and throw
 * NotImplementedException here, so a derived provider must override the ones its callers use.
 * GetLogValues is the exception and returns an empty string by default.
 */
using System;

namespace Zaldatec.Catalog.Providers {
    public class ProviderBase : ICalendarProvider, ICatalogProvider {
        protected Zaldatec.Catalog.Settings.BaseSyncSettings _settings;
        protected IAuditing _audit;
        protected AuthenticationMethod _authentication;
        protected string _userName;
        protected string _password;
        #region Constructors
        /// <summary>
        /// Credentials are read from the settings once, so later changes to the settings object are
        /// not seen through these fields.
        /// </summary>
        public ProviderBase(Zaldatec.Catalog.Settings.BaseSyncSettings settings, IAuditing audit) {
            _settings = settings;
            _audit = audit;
            _authentication = _settings.Authentication;
            _userName = _settings.UserName;
            _password = _settings.Password;
        }

        /// <summary>
        /// Leaves every field unset, so any method that reads _settings or the credentials fails on
        /// an instance built this way.
        /// </summary>
        protected ProviderBase() {

        } //to ease testing.
        #endregion

        #region Public methods
        #region internal methods
        /// <summary>
        /// Replaces line feeds with ¤n and carriage returns with ¤r so multi-line text stays on one
        /// line; "a\r\nb" becomes "a¤r¤nb". A null argument throws NullReferenceException.
        /// </summary>
        protected virtual string ConvertEOL(string psValue) {
            return psValue.Replace("\n", "¤n").Replace("\r", "¤r");
        }
        #endregion
        #region vCalendar related methods
        public virtual JalriZo.iCalendar.Calendar GetCalendar(vCard VCard, System.DateTime From, System.DateTime To) {
            throw new System.NotImplementedException();
        }
        public virtual JalriZo.iCalendar.Calendar GetCalendar(vCard VCard, System.DateTime From, System.DateTime To,
            URISubscriptions<SubscriptionUri> subscriptionList, int timeout) {
            throw new System.NotImplementedException();
        }
        public virtual JalriZo.iCalendar.Calendar GetCalendar(vCard VCard, System.DateTime From, System.DateTime To, System.DateTime StartTime) {
            throw new System.NotImplementedException();
        }
        public virtual vCards GetAllCatalogItems() {
            throw new System.NotImplementedException();
        }
        public virtual vCards GetContactsWithUpdatedCalender(DateTime startFrom) {
            throw new NotImplementedException();
        }
        #endregion
        #region vCatalog related methods
        public virtual adGroups GetAllGroupItems() {
            throw new System.NotImplementedException();
        }
        #endregion
        #region Exchange 2010 specific methods
        public virtual string GetFolderURI(vCard VCard) {
            throw new System.NotImplementedException();
        }
        public virtual string GetSubscriptionId(vCard VCard) {
            throw new System.NotImplementedException();
        }
        public virtual bool PollSubscriptions(vCard vCard, ref string URI, string SubscriptionID) {
            throw new System.NotImplementedException();
        }
        public virtual void RenewSubscription(string URI, string SubscriptionID) {
            throw new System.NotImplementedException();
        }
        public virtual void UnSubscribe(vCard vCard, string URI, string SubscriptionID) {
            throw new System.NotImplementedException();
        }
        #endregion
        #region Generic methods
        public virtual string GetLogValues() {
            return "";
        }
        #endregion
        #endregion
    }

}
