/*
 * Brand categories with fixed values 1 to 6; 0 matches none.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum PRIRARELBrand
    {
        Performance = 1,
        Health = 2,
        Workplace = 3,
        Fitness = 4,
        Tactical = 5,
        Other = 6,
    }
}
