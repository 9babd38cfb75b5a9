/*
 * Lists three tile display modes; only Single is numbered, so Dual is 1 and Asym 2.
 */
namespace Prirarel.Cloud.Core.Models
{
    public enum DynaMoTileDisplayType
    {
        Single = 0,
        Dual,
        Asym
    }
}
