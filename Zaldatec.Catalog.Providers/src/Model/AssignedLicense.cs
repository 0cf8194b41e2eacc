/*
 * Plain data holder: a SKU id string and a list of disabled plan strings.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.Providers.Model
{
    public class AssignedLicense
    {
        public List<string> DisabledPlans { get; set; }

        public string SkuId { get; set; }
    }
}
