/*
 * Numbers services from 1 to 11 in listed order; 0 is no member, so an unset value matches none.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum MicroserviceApiEnum
    {
        HumantrakExternalApi = 1,
        CloudApi,
        AthleteApi,
        TeamAPI,
        GroinbarApi,
        NordbordApi,
        PermissionsApi,
        DynamoApi,
        AirbandsApi,
        SmartSpeedApi,
        SmartSpeedExternalApi
    }
}
