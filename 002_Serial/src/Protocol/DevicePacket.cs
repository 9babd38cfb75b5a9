using System.Linq;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// The serial framing of the device: 02 02 CMD LEN payload CHK 03, CHK = ~(CMD + LEN + sum(payload)) &amp; 0xFF.
    /// </summary>
    public static class DevicePacket
    {
        public const byte StartOfPacket = 0x02;
        public const byte EndOfPacket = 0x03;

        public static byte[] CreateCommandPacket(DeviceCommand command, params byte[] data)
        {
            data = data ?? new byte[0];

            var packet = new byte[data.Length + 6];
            packet[0] = StartOfPacket;
            packet[1] = StartOfPacket;
            packet[2] = (byte)command;
            packet[3] = (byte)data.Length;
            data.CopyTo(packet, 4);
            packet[data.Length + 4] = Checksum(packet, 2, data.Length + 2);
            packet[data.Length + 5] = EndOfPacket;

            return packet;
        }

        /// <summary>
        /// A packet whose payload starts with a parameter byte, e.g. the stream (0 = main) a measure mode is for.
        /// </summary>
        public static byte[] CreateCommandPacket(DeviceCommand command, byte parameter, byte[] data)
        {
            return CreateCommandPacket(command, new[] { parameter }.Concat(data).ToArray());
        }

        public static byte Checksum(byte[] buffer, int offset, int count)
        {
            byte sum = 0;

            for (int i = offset; i < offset + count; i++)
            {
                sum += buffer[i];
            }

            return (byte)~sum;
        }
    }
}
