/*
 * Wraps a packet type and its raw bytes, and renders the bytes as text or as hex.
 */
using System;
using System.Linq;

namespace Prirarel.RalriVex.Win32.USB.Serial
{
    public class SerialResponse
    {
        readonly SerialPacketType _type;
        readonly byte[] _data;

        public SerialResponse(SerialPacketType type, byte[] data)
        {
            _type = type;
            _data = data;
        }

        /// <summary>
        /// Maps each byte to the char with that code, so bytes 0x48 0x69 give "Hi".
        /// </summary>
        public string AsString => string.Join("", _data.Select(Convert.ToChar));

        /// <summary>
        /// Formats each byte as two uppercase hex digits joined by spaces, so {0x0A, 0xFF} gives
        /// "0A FF".
        /// </summary>
        public string AsHex => string.Join(" ", _data.Select(b => $"{b:X2}"));
    }
}
