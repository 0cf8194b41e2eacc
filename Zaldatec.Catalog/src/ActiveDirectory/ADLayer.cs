using System;
using System.DirectoryServices;

namespace Zaldatec.Catalog.ActiveDirectory
{
    /// <summary>
    /// Extends IDisposable, so whoever creates a layer owns it and must dispose it once its
    /// searches are finished.
    /// </summary>
    public interface ADLayer : IDisposable
    {
        #region public ADLayer properties


        /// <summary>
        /// Gets the default SMTP domain for the entire organization.
        /// </summary>
        string DefaultSMTPDomain { get; }

        /// <summary>
        /// Gets an ADSearch object with all users and their AD attributes.
        /// </summary>
        ADSearch AllUsers { get; }

        /// <summary>
        /// Gets an ADSearch object with all mail enabled users and their AD attributes.
        /// </summary>
        ADSearch AllMailEnabledUsers { get; }

        ADSearch AllGroups { get; }
        #endregion 

        #region public ADLayer methods
        /// <summary>
        /// adgs is an array, so one call can cover several groups at once.
        /// </summary>
        ADSearch AllUsersInGroup(string[] adgs);

        ADSearch AllMailEnabledUsersInGroup(string[] adgs);

        /// <summary>
        /// Gets the DirectoryEntry object for the given Distinguished Name.
        /// </summary>
        /// <param name="distinguishedName">DN for the object</param>
        /// <returns>A DirectoryEntry object for the given DN</returns>
        DirectoryEntry GetDirectoryEntry(string distinguishedName);

        string GetMailboxUri(string name, bool useGC);

        /// <summary>
        /// DirectoryEntry is IDisposable; callers should dispose the entry this returns.
        /// </summary>
        DirectoryEntry FindUser(string principalname, bool useGC);
        #endregion
    }
}
