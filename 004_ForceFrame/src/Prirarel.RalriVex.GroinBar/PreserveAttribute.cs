using System;

namespace Prirarel.RalriVex.Common
{
    /// <summary>
    /// Marks a type the linker must keep.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
