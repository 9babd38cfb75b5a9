/*
 * Names two locations with implicit values, Hub as 0 and Forcedecks as 1.
 */
namespace Prirarel.Cloud.Core.Models
{
    public enum AthleteApiLocation
    {
        Hub,
        Forcedecks
    }
}
