/*
 * Bit flags for paddles; InnerLeft | InnerRight is 3, both inner.
 */
using System;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    [Flags]
    public enum PaddleSide
    {
        None = 0,
        InnerLeft = 1 << 0,
        InnerRight = 1 << 1,
        OuterLeft = 1 << 2,
        OuterRight = 1 << 3,
    }
}
