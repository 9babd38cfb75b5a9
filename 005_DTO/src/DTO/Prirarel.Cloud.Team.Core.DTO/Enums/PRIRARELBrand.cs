/*
 * Six brand categories numbered 1 to 6, each with a Description equal to its name. No member is
 * zero, so default(PRIRARELBrand) matches none of them.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Team.Core.DTO
{
    public enum PRIRARELBrand
    {
        [Description("Performance")]
        Performance = 1,
        [Description("Health")]
        Health = 2,
        [Description("Workplace")]
        Workplace = 3,
        [Description("Fitness")]
        Fitness = 4,
        [Description("Tactical")]
        Tactical = 5,
        [Description("Other")]
        Other = 6
    }
}
