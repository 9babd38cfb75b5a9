/*
 * Encodes the sample range as a byte: Signed 0, Positive 1.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public enum SampleRange : byte
    {
        Signed = 0b0000_0000,
        Positive = 0b0000_0001
    }
}
