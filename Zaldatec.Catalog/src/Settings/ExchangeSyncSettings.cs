using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.WebDAV;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// The settings of the Exchange providers (2003 to 365, and Azure AD), from the section "ProviderExchange".
    /// </summary>
    public class ExchangeSyncSettings : BaseSyncSettings
    {
        public const string Section = "ProviderExchange";

        public string _ldapServer;
        public string _ldapFilter;
        public string _organizationUnit;
        public bool _useGroup;
        public string[] _includedGroups;
        public bool _SyncUsersWithNoMailbox;
        public bool _alternativeURIEnabled;
        public string _alternativeURI;
        public AuthenticationType _authType;

        public ExchangeSyncSettings(Profile profile)
        {
            LoadBaseSettings(profile);
            string ldapServer = profile.GetValue(Section, "LdapServer", "");
            // An empty entry is stored as null, so an absent server shows up as null rather than
            // "".
            _ldapServer = ldapServer == "" ? null : ldapServer;
            _ldapFilter = profile.GetValue(Section, "LdapFilter", "(&(objectCategory=person)(objectClass=user)(mail=*))");
            _organizationUnit = profile.GetValue(Section, "OrganizationUnit", "");
            _useGroup = profile.GetValue(Section, "UseGroup", false);
            // E.g. "Sales; IT" gives [Sales, IT]; an empty entry gives an empty array.
            _includedGroups = SplitList(profile.GetValue(Section, "IncludedGroups", "")).ToArray();
            _SyncUsersWithNoMailbox = profile.GetValue(Section, "SyncUsersWithNoMailbox", false);
            _alternativeURIEnabled = profile.GetValue(Section, "AlternativeURIEnabled", false);
            _alternativeURI = profile.GetValue(Section, "AlternativeURI", "");
            // Ntlm when the entry is missing or names no AuthenticationType.
            _authType = GetEnum(profile, Section, "AuthType", AuthenticationType.Ntlm);
            // A field wrapped in double quotes becomes a constant without them, e.g. "EU" in
            // quotes gives constant EU. A lone '"' is too short to count and becomes an attribute
            // name.
            ContactFieldsMapping = SplitList(profile.GetValue(Section, "ContactFieldsMapping", ""))
                .Select(field => field.Length > 1 && field.StartsWith("\"") && field.EndsWith("\"")
                    ? new ContactFieldMapping(field.Substring(1, field.Length - 2), true)
                    : new ContactFieldMapping(field, false))
                .ToList();
            ExternalContactIdAdField = profile.GetValue(Section, "ExternalContactIdAdField", "");
            CompanyDomain = profile.GetValue(Section, "CompanyDomain", "");
            ApplicationId = profile.GetValue(Section, "ApplicationId", "");
            // An entry here replaces the public endpoint used by default.
            LoginUrl = profile.GetValue(Section, "LoginUrl", "https://login.windows.net");
            GraphUrl = profile.GetValue(Section, "GraphUrl", "https://graph.windows.net");
            OfficeUrl = profile.GetValue(Section, "OfficeUrl", "https://outlook.office365.com");
        }

        /// <summary>
        /// Gets the columns of the contacts sent to the Catalog, in order ("ContactFieldsMapping": attribute names
        /// separated by ';', a constant in double quotes).
        /// </summary>
        public List<ContactFieldMapping> ContactFieldsMapping { get; private set; }

        /// <summary>
        /// Gets the attribute whose value identifies a contact in the Catalog.
        /// </summary>
        public string ExternalContactIdAdField { get; private set; }

        public string CompanyDomain { get; private set; }
        public string ApplicationId { get; private set; }

        /// <summary>
        /// Gets the base addresses of the Azure AD sign-in, the Azure AD Graph API and the Outlook REST API.
        /// </summary>
        public string LoginUrl { get; private set; }
        public string GraphUrl { get; private set; }
        public string OfficeUrl { get; private set; }

        /// <summary>
        /// Gets the Active Directory attributes to read besides the default ones: the mapped ones and the contact id.
        /// </summary>
        public string[] RequiredADProperties()
        {
            // Constants and an empty contact id attribute are left out; duplicates are kept. E.g.
            // mail;"EU";sn with id employeeID gives mail, sn, employeeID.
            return ContactFieldsMapping.Where(field => !field.IsConstant).Select(field => field.Value)
                .Concat(new[] { ExternalContactIdAdField })
                .Where(property => property != "")
                .ToArray();
        }
    }
}
