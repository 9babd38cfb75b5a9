/*
 * Lists threshold directions: Below is 0, Within 1, Outside 2 and Above 3.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum ThresholdDirection
    {
        Below = 0,
        Within,
        Outside,
        Above
    }
}
