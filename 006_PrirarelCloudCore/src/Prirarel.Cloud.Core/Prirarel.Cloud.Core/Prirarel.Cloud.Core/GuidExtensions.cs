/*
 * Reports whether a Guid equals Guid.Empty, as an extension method.
 */
using System;

namespace Prirarel.Cloud.Core
{
    public static class GuidExtensions
    {
        public static bool IsEmpty(this Guid value)
        {
            return value == Guid.Empty;
        }
    }
}
