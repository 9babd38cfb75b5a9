/*
 * Holds organization data with a non-nullable DefaultRegion, so an unset region is 0, which is no
 * AzureRegion member.
 */
using System;

namespace Prirarel.Cloud.Core.Models.Models
{
    public class Organization
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string LogoUri { get; set; }

        public AzureRegion DefaultRegion { get; set; }
    }
}
