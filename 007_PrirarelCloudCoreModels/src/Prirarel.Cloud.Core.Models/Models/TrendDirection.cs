/*
 * Lists trend directions, with None as 0 and so the default value.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum TrendDirection
    {
        None = 0,
        Positive,
        Negative
    }
}
