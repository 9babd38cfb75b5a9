/*
 * Checks one framed packet in a receive buffer and unpacks it into its command byte and payload.
 */
using System;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// A packet received from the device (framing in DevicePacket).
    /// </summary>
    public class DeviceResponse
    {
        public DeviceCommand DataType { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// Reads the packet at offset; refuses one whose framing or checksum is wrong.
        /// </summary>
        public static DeviceResponse FromReponsePacket(byte[] buffer, int offset)
        {
            if (buffer[offset] != DevicePacket.StartOfPacket || buffer[offset + 1] != DevicePacket.StartOfPacket)
            {
                throw new DevicePacketException("Packet does not start with STX STX");
            }

            // The length byte fixes where everything else lies: a packet spans length + 6 bytes
            // from offset, and the buffer must hold all of them or indexing throws.
            int length = buffer[offset + 3];

            // The checksum covers CMD, LEN and the payload, which is length + 2 bytes; with a
            // 2-byte payload the checksum sits at offset + 6 and ETX at offset + 7.
            if (buffer[offset + length + 4] != DevicePacket.Checksum(buffer, offset + 2, length + 2))
            {
                throw new DevicePacketException("Packet checksum is wrong");
            }

            if (buffer[offset + length + 5] != DevicePacket.EndOfPacket)
            {
                throw new DevicePacketException("Packet does not end with ETX");
            }

            var data = new byte[length];
            Array.Copy(buffer, offset + 4, data, 0, length);

            return new DeviceResponse
            {
                DataType = (DeviceCommand)buffer[offset + 2],
                Data = data
            };
        }
    }
}
