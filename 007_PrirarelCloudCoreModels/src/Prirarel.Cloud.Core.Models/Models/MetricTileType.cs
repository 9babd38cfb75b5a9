/*
 * Lists two metric tile kinds, Test as 0 and Calculation as 1.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum MetricTileType
    {
        Test = 0,
        Calculation
    }
}
