/*
 * Combinable access bits; Read | Write is 3, and Admin alone is 8.
 */
using System;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    [Flags]
    public enum PermissionAccess
    {
        None = 0,
        Read = 1 << 0,
        Write = 1 << 1,
        Delete = 1 << 2,
        Admin = 1 << 3,
    }
}
