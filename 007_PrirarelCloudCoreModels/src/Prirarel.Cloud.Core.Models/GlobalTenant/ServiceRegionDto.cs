/*
 * Pairs one microservice with one Azure region and the URL for that combination.
 */
using Prirarel.Cloud.Core.Models.Models;

namespace Prirarel.Cloud.Core.Models.GlobalTenant
{
    public class ServiceRegionDto
    {
        public AzureRegion Region { get; set; }
        public MicroserviceApiEnum Service { get; set; }
        public string Url { get; set; }
    }
}
