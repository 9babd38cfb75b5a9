using System;

namespace Prirarel.RalriVex.Win32.USB
{
    [Flags]
    public enum SampleFormat : byte
    {
        SamplePerChannel = 0b0000_0000,
        SampleAveragePerPlate = 0b0000_0001,

        SampleSizeFull = 0b0000_0000,
        SampleSizeDelta = 0b0001_0000 // stream samples with the difference to the last one instead of an absolute value
    }
}
