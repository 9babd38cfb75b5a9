/*
 * Shares one open serial port per port name among several users and moves its DataReceived
 * subscription to whichever user asked last. Every lookup and change happens under a lock on the
 * dictionary.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Prirarel.RalriVex.Win32.USB.Utils
{
    /// <summary>
    /// Opens the serial port of a device and keeps it open; its data goes to the handler of the last user.
    /// </summary>
    public static class DeviceHandler
    {
        public const int BaudRate = 115200;

        private static readonly Dictionary<string, (SerialPort Port, string UserId, SerialDataReceivedEventHandler Handler)> ports =
            new Dictionary<string, (SerialPort, string, SerialDataReceivedEventHandler)>();

        public static SerialPort GetCurrentPort(SerialDataReceivedEventHandler onDataReceived, string portName, string userId)
        {
            if (string.IsNullOrEmpty(portName))
            {
                return null;
            }

            lock (ports)
            {
                if (ports.TryGetValue(portName, out var current) && current.Port.IsOpen)
                {
                    // The same user gets the port back unchanged, and a new handler passed on this
                    // call is not attached.
                    if (current.UserId == userId)
                    {
                        return current.Port;
                    }

                    // A different user takes over and the old handler is detached; when the new
                    // handler is null, as XModemSender passes, no handler reads the port, so the
                    // caller can read it directly.
                    if (current.Handler != null)
                    {
                        current.Port.DataReceived -= current.Handler;
                    }
                }
                else
                {
                    // With no entry or a closed port, any old port is disposed and a new one is
                    // opened at 115200 baud, 8N1; if Open throws, the dictionary entry stays as it
                    // was.
                    current.Port?.Dispose();
                    current.Port = new SerialPort(portName, BaudRate, Parity.None, 8, StopBits.One);
                    current.Port.Open();
                }

                if (onDataReceived != null)
                {
                    current.Port.DataReceived += onDataReceived;
                }

                ports[portName] = (current.Port, userId, onDataReceived);

                return current.Port;
            }
        }
    }
}
