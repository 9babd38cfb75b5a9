/*
 * Carries organization data; DefaultRegion is nullable here, so an absent region is null instead
 * of 0, which no AzureRegion member uses.
 */
using System;
using Prirarel.Cloud.Core.Models.Models;

namespace Prirarel.Cloud.Core.Models.GlobalTenant
{
    public class OrganizationDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string LogoUri { get; set; }

        public AzureRegion? DefaultRegion { get; set; }

        public bool GlobalTenantEnabled { get; set; }
    }
}
