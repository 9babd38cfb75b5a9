/*
 * Permission scope, from None at 0 through Group to Global.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum PermissionLevel
    {
        None = 0,
        Group = 1,
        Global = 2
    }
}
