/*
 * Kinds of backend a catalog can come from, each with display text in a Description attribute;
 * several members are marked Obsolete.
 */
using System;
using System.ComponentModel;

namespace Zaldatec.Catalog
{
    public enum Provider
    {
        /// <summary>
        /// Values are implicit, so Undefined is 0 and AzureAd is 8; reordering or inserting members
        /// shifts them.
        /// </summary>
        [Description("Undefined")]
        Undefined,

        [Description("Domino")]
        [Obsolete()]
        Domino,
        /// <summary>
        /// Leagacy Exchange option (2003 and prior)
        /// </summary>
        [Description("Exchange")]
        [Obsolete()]
        Exchange,
        [Description("Exchange 2007")]
        Exchange2007,
        [Description("Exchange 2010/2013/2016")]
        Exchange2010,
        [Description("Groupwise")]
        [Obsolete()]
        Groupwise,
        [Description("Other")]
        [Obsolete()]
        Other,
        [Description("Office 365")]
        Exchange365,
        [Description("Exchange 365 / Azure AD")]
        AzureAd
    }
}
