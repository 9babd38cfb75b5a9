/*
 * Encodes the sequence counter width as a byte, from none to 32 bits.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public enum SequenceCounter : byte
    {
        None = 0,
        EightBit = 1,
        SixteenBit = 2,
        ThirtyTwoBit = 3
    }
}
