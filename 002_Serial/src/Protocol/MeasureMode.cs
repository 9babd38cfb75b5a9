namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// How the device streams its samples. Sent as the data of SetMeasModeMainStream:
    /// sample rate (Hz, 16 bit little-endian), SampleFormat, SampleRange, SequenceCounter.
    /// </summary>
    public class MeasureMode
    {
        public int SampleRate { get; set; } = 50;

        public SampleFormat SampleFormat { get; set; }

        public SampleRange SampleRange { get; set; }

        public SequenceCounter SequenceCounter { get; set; }

        /// <summary>
        /// The mode a device streams in after one of the start commands: full samples per channel,
        /// signed after the ...WNegative commands, with a 16 bit sequence counter after the ...WCounter ones
        /// (the same for both device types).
        /// </summary>
        public static MeasureMode DefaultForCommand(DeviceCommand command, DeviceType deviceType)
        {
            return new MeasureMode
            {
                SampleFormat = SampleFormat.SamplePerChannel | SampleFormat.SampleSizeFull,
                SampleRange = command == DeviceCommand.StartMeasWNegative || command == DeviceCommand.StartMeasWCounterNegative
                    ? SampleRange.Signed : SampleRange.Positive,
                SequenceCounter = command == DeviceCommand.StartMeasWCounter || command == DeviceCommand.TriggerStartWCounter
                    || command == DeviceCommand.StartMeasWCounterNegative ? SequenceCounter.SixteenBit : SequenceCounter.None
            };
        }

        public static MeasureMode FromDataPacket(byte[] data, int offset)
        {
            return new MeasureMode
            {
                SampleRate = data[offset] | (data[offset + 1] << 8),
                SampleFormat = (SampleFormat)data[offset + 2],
                SampleRange = (SampleRange)data[offset + 3],
                SequenceCounter = (SequenceCounter)data[offset + 4]
            };
        }

        public byte[] ToDataPacket()
        {
            return new[] { (byte)(SampleRate & 0xFF), (byte)(SampleRate >> 8), (byte)SampleFormat, (byte)SampleRange, (byte)SequenceCounter };
        }
    }
}
