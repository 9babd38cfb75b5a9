/*
 * Sends one fixed six-byte request frame over an open serial port and gathers the reply through
 * the port's DataReceived event until a complete frame has arrived. It then returns the parsed
 * response, or null if none arrived in time. The calling thread blocks on a ManualResetEvent that
 * the handler sets from the port's event thread. The port is closed at the end of every call, so
 * each call needs a port that has been reopened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace Prirarel.RalriVex.Win32.USB.Serial
{
    public static class SerialPacket
    {
        private const byte StartTransmission = 0x02;
        private const byte EndTransmission = 0x03;
        public static SerialResponse SynchronousSend(SerialPacketType type, byte[] data, SerialPort port, bool waitForResponse = true)
        {
            // Any other packet type throws before anything is written to the port.
            if (!new[]
            {
                SerialPacketType.VersionRequest,
                SerialPacketType.HardwareAddressRequest,
                SerialPacketType.GetSerialNumberRequest,
                SerialPacketType.EnterBootloaderModeRequest,
                SerialPacketType.FlashPowerLedRequest,
            }.Contains(type))
            {
                throw new NotImplementedException("This request type is not currently supported");
            }

            // The frame is two start markers, the type, a length byte of 0, the checksum, and the
            // end marker.
            var request = new byte[]
            {
                StartTransmission,
                StartTransmission,
                (byte) type,
                0,
                Checksum(type, data),
                EndTransmission
            };

            SerialResponse response = null;

            var signal = new ManualResetEvent(false);
            var received = new List<byte>();

            // Bytes build up in received across events, because a reply can arrive split over
            // several DataReceived calls.
            void SerialDataHandler(object sender, SerialDataReceivedEventArgs args)
            {
                var toRead = port.BytesToRead;
                var bin = new byte[toRead];
                var read = port.Read(bin, 0, toRead);

                if (toRead == 0)
                {
                    return;
                }

                received.AddRange(bin.Take(read));

                // Byte 3 is the payload length. For example, a length of 3 needs 4 + 3 + 2 = 9
                // bytes before parsing, and shorter input waits for the next event.
                if (received.Count < 4 || received.Count < 4 + received[3] + 2)
                {
                    return;
                }

                bin = received.ToArray();

                // The first four bytes and the last two are removed, which leaves the payload.
                var receivedData = bin.Skip(4).Reverse().Skip(2).Reverse().ToArray();

                var responseType = (SerialPacketType) bin[2];

                response = new SerialResponse(responseType, receivedData);
                signal.Set();
            }

            port.DataReceived += SerialDataHandler;
            try
            {
                port.Write(request, 0, request.Length);

                if (waitForResponse)
                {
                    // If the wait times out, response stays null. SerialPort's default ReadTimeout
                    // is infinite, and with it this call waits without limit.
                    signal.WaitOne(port.ReadTimeout);
                }
            }
            finally
            {
                // The handler is detached before the port is closed, and errors from Close are
                // ignored. The port is also closed when waitForResponse is false.
                port.DataReceived -= SerialDataHandler;

                if (port.IsOpen)
                {
                    try
                    {
                        port.Close();
                    }
                    catch
                    {
                    }
                }
            }

            return response;
        }

        private static byte Checksum(SerialPacketType type, byte[] data)
        {
            var buffer = new byte[data.Length + 2];
            data.CopyTo(buffer, 2);

            buffer[1] = (byte) data.Length;
            buffer[0] = (byte) type;

            // The checksum is the bitwise complement of the byte-wrapping sum of type, length and
            // data bytes. For example, type value 1 with empty data gives buffer {1, 0}, a sum of
            // 1, and a checksum of 0xFE.
            return (byte) ~buffer.Aggregate((byte) 0, (a, b) => (byte) (a + b));
        }


    }
}
