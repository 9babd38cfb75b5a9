/*
 * Answers permission questions on the two permission enums. A level is tested by exact equality,
 * so Global does not imply Group. Access flags are tested with HasFlag, and a higher right only
 * counts when the lower rights it builds on are also set.
 */
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class PermissionExtensions
    {
        public static bool HasGroupPermission(this PermissionLevel permissionLevel)
        {
            return permissionLevel == PermissionLevel.Group;
        }

        public static bool HasGlobalPermission(this PermissionLevel permissionLevel)
        {
            return permissionLevel == PermissionLevel.Global;
        }

        public static bool HasReadPermission(this PermissionAccess access)
        {
            return access.HasFlag(PermissionAccess.Read);
        }

        /// <summary>
        /// Write without Read yields false; likewise Delete needs Write and Read as well, and Admin
        /// needs Read.
        /// </summary>
        public static bool HasWritePermission(this PermissionAccess access)
        {
            return access.HasFlag(PermissionAccess.Write) && access.HasFlag(PermissionAccess.Read);
        }

        public static bool HasDeletePermission(this PermissionAccess access)
        {
            return access.HasFlag(PermissionAccess.Delete) && access.HasFlag(PermissionAccess.Write) && access.HasFlag(PermissionAccess.Read);
        }

        public static bool HasAdminPermission(this PermissionAccess access)
        {
            return access.HasFlag(PermissionAccess.Admin) && access.HasFlag(PermissionAccess.Read);
        }
    }
}
