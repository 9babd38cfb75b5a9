/*
 * Thrown by DeviceResponse and SampleStreamDecoder when a received packet breaks the framing or
 * the measure mode.
 */
using System;

namespace Prirarel.RalriVex.Win32.USB
{
    public class DevicePacketException : Exception
    {
        public DevicePacketException(string message) : base(message)
        {
        }
    }
}
