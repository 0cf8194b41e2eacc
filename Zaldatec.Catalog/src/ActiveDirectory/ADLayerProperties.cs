namespace Zaldatec.Catalog.ActiveDirectory
{
    /// <summary>
    /// LDAP attribute names, all in lowercase.
    /// </summary>
    public static class ADLayerProperties
    {
    /// <summary>
	/// givenname
	/// </summary>
	public const string GIVENNAME = "givenname";

	/// <summary>
	/// sn
	/// </summary>
	public const string SN = "sn";

	/// <summary>
	/// displayname
	/// </summary>
	public const string DISPLAYNAME = "displayname";

	/// <summary>
	/// userprincipalname
	/// </summary>
	public const string USERPRINCIPALNAME = "userprincipalname";

	/// <summary>
	/// distinguishedname
	/// </summary>
	public const string DISTINGUISHEDNAME = "distinguishedname";

	/// <summary>
	/// title
	/// </summary>
	public const string TITLE = "title";

	/// <summary>
	/// company
	/// </summary>
	public const string COMPANY = "company";

	/// <summary>
	/// department
	/// </summary>
	public const string DEPARTMENT = "department";

	/// <summary>
	/// assistant
	/// </summary>
	public const string ASSISTANT = "assistant";

	/// <summary>
	/// manager
	/// </summary>
	public const string MANAGER = "manager";

	/// <summary>
	/// homephone
	/// </summary>
	public const string HOMEPHONE = "homephone";

	/// <summary>
	/// facsimiletelephonenumber
	/// </summary>
	public const string FACSIMILETELEPHONENUMER = "facsimiletelephonenumber";

	/// <summary>
	/// mobile
	/// </summary>
	public const string MOBILE = "mobile";

	/// <summary>
	/// pager
	/// </summary>
	public const string PAGER = "pager";

	/// <summary>
	/// telephonenumber
	/// </summary>
	public const string TELEPHONENUMBER = "telephonenumber";

	/// <summary>
	/// mail
	/// </summary>
	public const string MAIL = "mail";

	/// <summary>
	/// info
	/// </summary>
	public const string INFO = "info";

	/// <summary>
	/// streetaddress
	/// </summary>
	public const string STREETADDRESS = "streetaddress";

	/// <summary>
	/// postalcode
	/// </summary>
	public const string POSTALCODE = "postalcode";

	/// <summary>
	/// l
	/// </summary>
	public const string L = "l";

	/// <summary>
	/// st
	/// </summary>
	public const string ST = "st";

	/// <summary>
	/// co
	/// </summary>
	public const string CO = "co";

	 /// <summary>
	 /// targetaddress
	 /// </summary>
        public const string TARGETADDRESS = "targetaddress";

        /// <summary>
        /// Every layer built by ADLayerFactory loads these, in this order, ahead of its required
        /// properties. An entry added here is loaded by every such layer. The factory's duplicate
        /// removal is case-sensitive, so callers should pass these names in the same lowercase
        /// form.
        /// </summary>
        internal static string[] AD_PROPERTIES = new[]
        {
            GIVENNAME,
            SN,
            DISPLAYNAME,
            USERPRINCIPALNAME,
            DISTINGUISHEDNAME,
            TITLE,
            COMPANY,
            DEPARTMENT,
            ASSISTANT,
            MANAGER,
            HOMEPHONE,
            FACSIMILETELEPHONENUMER,
            MOBILE,
            PAGER,
            TELEPHONENUMBER,
            MAIL,
            INFO,
            STREETADDRESS,
            POSTALCODE,
            L,
            ST,
            CO,
            TARGETADDRESS
        };
    }
}
