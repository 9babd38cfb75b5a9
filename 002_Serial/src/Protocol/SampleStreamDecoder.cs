using System;
using System.Linq;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// The payload of the stream packets, defined here once (the stand-in device sends it with ToResponsePacket):
    /// [sequence counter: 0, 1, 2 or 4 bytes little-endian, as Mode.SequenceCounter says]
    /// then one value per channel in 1/4 N (the unit of the calibration table):
    /// - full samples (Stream, StreamWCounter, StreamDataExt): 16 bit little-endian, signed for SampleRange.Signed,
    ///   unsigned for SampleRange.Positive;
    /// - delta samples (StreamDataExtDelta, in a SampleSizeDelta mode): one signed byte per channel, the change since
    ///   the sample before; a full sample comes first and wherever a change does not fit in a byte.
    /// </summary>
    public class SampleStreamDecoder
    {
        private int[] lastValues;

        public SampleStreamDecoder(MeasureMode mode, DeviceType deviceType, bool fourChannels)
        {
            Mode = mode;
            DeviceType = deviceType;
            Channels = fourChannels ? 4 : 2;
        }

        public MeasureMode Mode { get; }

        public DeviceType DeviceType { get; }

        /// <summary>
        /// The channels a sample holds at least: the four paddles of a ForceFrame, else the two legs.
        /// </summary>
        public int Channels { get; }

        /// <summary>
        /// The sample of a stream packet; null for any other packet.
        /// </summary>
        public DeviceSample DeviceResponseToSample(DeviceResponse response)
        {
            bool delta = response.DataType == DeviceCommand.StreamDataExtDelta;

            if (!delta && response.DataType != DeviceCommand.Stream && response.DataType != DeviceCommand.StreamWCounter
                && response.DataType != DeviceCommand.StreamDataExt)
            {
                return null;
            }

            int offset = CounterSize;
            int count = (response.Data.Length - offset) / (delta ? 1 : 2);

            if (count < Channels || (delta && lastValues?.Length != count))
            {
                throw new DevicePacketException($"Stream packet of {response.Data.Length} bytes does not fit the measure mode");
            }

            var values = new int[count];

            for (int i = 0; i < count; i++)
            {
                values[i] = delta ? lastValues[i] + (sbyte)response.Data[offset + i]
                    : Mode.SampleRange == SampleRange.Signed ? BitConverter.ToInt16(response.Data, offset + 2 * i)
                    : BitConverter.ToUInt16(response.Data, offset + 2 * i);
            }

            lastValues = values;

            return new DeviceSample { Force = values.Select(v => v / 4.0).ToArray() };
        }

        /// <summary>
        /// The stream packet of one sample (forces in N) as the device sends it; fullSampleCommand is the packet
        /// type of full samples for the start command received.
        /// </summary>
        public byte[] ToResponsePacket(DeviceCommand fullSampleCommand, double[] force, uint sequence)
        {
            int min = Mode.SampleRange == SampleRange.Signed ? short.MinValue : 0;
            int max = Mode.SampleRange == SampleRange.Signed ? short.MaxValue : ushort.MaxValue;
            var values = force.Select(f => Math.Max(min, Math.Min(max, (int)Math.Round(f * 4.0)))).ToArray();

            bool delta = Mode.SampleFormat.HasFlag(SampleFormat.SampleSizeDelta) && lastValues?.Length == values.Length
                && values.Zip(lastValues, (v, last) => v - last).All(d => d >= sbyte.MinValue && d <= sbyte.MaxValue);

            var samples = delta
                ? values.Zip(lastValues, (v, last) => (byte)(sbyte)(v - last))
                : values.SelectMany(v => BitConverter.GetBytes((ushort)v));

            lastValues = values;

            var data = BitConverter.GetBytes(sequence).Take(CounterSize).Concat(samples).ToArray();

            return DevicePacket.CreateCommandPacket(delta ? DeviceCommand.StreamDataExtDelta : fullSampleCommand, data);
        }

        private int CounterSize => Mode.SequenceCounter == SequenceCounter.EightBit ? 1
            : Mode.SequenceCounter == SequenceCounter.SixteenBit ? 2
            : Mode.SequenceCounter == SequenceCounter.ThirtyTwoBit ? 4 : 0;
    }
}
