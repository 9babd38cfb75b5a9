/*
 * Pushes a firmware image to the bootloader over the shared serial port using XMODEM. SendData
 * waits for the receiver's NAK, then sends numbered 132-byte blocks through Send, which retries
 * until it gets an ACK, and ends with EOT. Any exception, including a read timeout, is logged and
 * returns false.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Serilog;

namespace Prirarel.RalriVex.Win32.USB.Utils
{
    /// <summary>
    /// Sends a firmware image to the device's bootloader with XMODEM (128 byte blocks, arithmetic checksum).
    /// </summary>
    public static class XModemSender
    {
        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte SUB = 0x1A;
        private const int BlockSize = 128;
        private const int MaxRetries = 10;

        public static bool SendData(string portName, byte[] data)
        {
            try
            {
                // Taken from the data logger, so that the answers are read here
                SerialPort port = DeviceHandler.GetCurrentPort(null, portName, nameof(XModemSender));
                // Each ReadByte waits up to 10 s, and a silent device throws TimeoutException,
                // which the catch below handles; an empty port name gives a null port and also
                // ends in the catch.
                port.ReadTimeout = 10000;

                // The receiver asks for the first block with NAK
                while (port.ReadByte() != NAK)
                {
                }

                byte blockNumber = 1;

                // The block number is a byte, so it wraps from 255 to 0.
                for (int offset = 0; offset < data.Length; offset += BlockSize, blockNumber++)
                {
                    var block = new byte[BlockSize + 4];
                    block[0] = SOH;
                    block[1] = blockNumber;
                    block[2] = (byte)~blockNumber;

                    for (int i = 0; i < BlockSize; i++)
                    {
                        // The last block is padded with SUB: 300 bytes give three blocks, and the
                        // third holds 44 data bytes and 84 SUB.
                        block[i + 3] = offset + i < data.Length ? data[offset + i] : SUB;
                    }

                    // The checksum is the sum of the 128 data bytes modulo 256, through the byte
                    // cast.
                    block[BlockSize + 3] = (byte)block.Skip(3).Take(BlockSize).Sum(b => b);

                    if (!Send(port, block))
                    {
                        return false;
                    }
                }

                return Send(port, new[] { EOT });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "XModemSender.SendData");
                return false;
            }
        }

        private static bool Send(SerialPort port, byte[] packet)
        {
            for (int retry = 0; retry < MaxRetries; retry++)
            {
                port.Write(packet, 0, packet.Length);

                // CAN aborts at once, while NAK or any other byte causes a resend, up to 10 writes
                // in all.
                int answer = port.ReadByte();

                if (answer == ACK)
                {
                    return true;
                }

                if (answer == CAN)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
