/*
 * Declaration order differs from the values; default(Sex) is 0, which is Male, not Unknown.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Sex
    {
        [Description("Not Known")]
        Unknown = 9,
        Male = 0,
        Female = 1,
        [Description("Not Applicable")]
        NotApplicable = 99,
    }
}
