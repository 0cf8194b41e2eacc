using System.Collections.Generic;

namespace Zaldatec.Catalog
{
    /// <summary>
    /// The contacts a provider returns.
    /// </summary>
    public class vCards : List<vCard>
    {
    }
}
