/*
 * Flags enum: each right is one bit, so Read|Write is 3.
 */
using System;

namespace Prirarel.Cloud.Core.Models
{
    [Flags]
    public enum UserAccessType
    {
        None = 0,
        Read = 1 << 0,
        Write = 1 << 1,
        Delete = 1 << 2,
        Admin = 1 << 3
    }
}
