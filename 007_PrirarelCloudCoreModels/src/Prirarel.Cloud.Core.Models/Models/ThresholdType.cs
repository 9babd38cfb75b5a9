/*
 * Range and Percentage share value 1, so stored numbers cannot tell them apart.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum ThresholdType
    {
        Unspecified = 0,
        Range = 1,
        Percentage = 1,
        Absolute = 2,
        Cov = 3
    }
}
