/*
 * Side selector; Both is 0, so it is the default.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Side
    {
        Both = 0,
        Left = 1,
        Right = 2
    }
}
