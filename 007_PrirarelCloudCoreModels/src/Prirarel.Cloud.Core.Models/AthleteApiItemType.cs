/*
 * Names three item kinds, Category, Group and Athlete, stored as 0, 1 and 2.
 */
namespace Prirarel.Cloud.Core.Models
{
    public enum AthleteApiItemType
    {
        Category = 0,
        Group = 1,
        Athlete = 2
    }
}
