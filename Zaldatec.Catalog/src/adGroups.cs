using System.Collections.Generic;

namespace Zaldatec.Catalog
{
    /// <summary>
    /// The Active Directory groups a provider returns.
    /// </summary>
    public class adGroups : List<adGroup>
    {
    }
}
