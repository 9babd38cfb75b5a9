/*
 * Lists limb options with fixed numbers, Left as 0 through LeftAndRight as 4.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1
{
    public enum Limb
    {
        Left = 0,
        Right = 1,
        Both = 2,
        Asym = 3,
        LeftAndRight = 4
    }
}
