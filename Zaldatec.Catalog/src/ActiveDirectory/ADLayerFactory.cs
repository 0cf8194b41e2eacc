namespace Zaldatec.Catalog.ActiveDirectory
{
    using System.Collections.Generic;
    using System.Linq;

    public class ADLayerFactory
    {
        public ADLayer Create(string server, string organizationUnit, string username, string password, bool readOnly,
            string[] requiredADProperties, string ldapFilter)
        {
            var adLayer = new ADLayerInternal(server, organizationUnit, username, password, readOnly, ldapFilter);
            InitializePropertiesToLoad(adLayer, requiredADProperties);
            return adLayer;
        }

        public ADLayer Create(string server, string organizationUnit, string[] requiredADProperties, string ldapFilter)
        {
            var adLayer = new ADLayerInternal(server, organizationUnit, ldapFilter);
            InitializePropertiesToLoad(adLayer, requiredADProperties);
            return adLayer;
        }


        /// <summary>
        /// Sets the properties to load to the default AD properties plus the required ones, without duplicates.
        /// </summary>
        /// <param name="adl">object that handles communications with contact and address book data.</param>
        /// <param name="requiredADProperties">The additional AD properties to load.</param>
        private void InitializePropertiesToLoad(ADLayerInternal adl, string[] requiredADProperties)
        {
            // Copy the shared default array so the appends below never alter it for other layers;
            // the defaults keep their order at the front.
            var properties = new List<string>(ADLayerProperties.AD_PROPERTIES);

            // Throws ArgumentNullException when requiredADProperties is null; an empty array
            // leaves just the defaults.
            properties.AddRange(requiredADProperties);

            // Distinct is case-sensitive and keeps first occurrences, so "Mail" would be kept
            // alongside "mail".
            adl.PropertiesToLoad = new List<string>(properties.Distinct());
        }
    }
}
