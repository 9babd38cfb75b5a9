/*
 * Male is 0 and the default, Female is 1, then Unknown is 9 and NotApplicable 99.
 */
namespace Prirarel.Cloud.Core.Models
{
    public enum Sex
    {
        Male,
        Female,
        Unknown = 9,
        NotApplicable = 99
    }
}
