/*
 * Builds the device's fixed command packets once, at type initialisation, through DevicePacket, so
 * each one is a byte array ready to write. The fields are public and writable, and NordDataLogger
 * replaces SetSerialNo at run time.
 */
using System.Text;

namespace Prirarel.RalriVex.Win32.USB.Resources
{
    /// <summary>
    /// The command packets sent to the device (framing in DevicePacket); the bootloader's commands are ASCII text.
    /// </summary>
    public static class NordBordCommand
    {
        /// <summary>
        /// A command without data is six bytes long: 02 02 CMD 00, then the checksum ~CMD, then 03.
        /// </summary>
        public static byte[] Version = DevicePacket.CreateCommandPacket(DeviceCommand.ReqVersion);
        public static byte[] GetSerialNo = DevicePacket.CreateCommandPacket(DeviceCommand.GetSerialNo);
        public static byte[] GetDeviceType = DevicePacket.CreateCommandPacket(DeviceCommand.GetDeviceType);

        // Set to the serial number's digits by NordDataLogger.SetSerialNo
        public static byte[] SetSerialNo = DevicePacket.CreateCommandPacket(DeviceCommand.SetSerialNo);

        /// <summary>
        /// The start packets differ only in their command byte; MeasureMode.DefaultForCommand gives
        /// the stream format that each one leads to.
        /// </summary>
        public static byte[] Start = DevicePacket.CreateCommandPacket(DeviceCommand.TriggerStart);
        public static byte[] StartWCounter = DevicePacket.CreateCommandPacket(DeviceCommand.TriggerStartWCounter);
        public static byte[] StartWCounterNegative = DevicePacket.CreateCommandPacket(DeviceCommand.StartMeasWCounterNegative);
        public static byte[] StartWNegative = DevicePacket.CreateCommandPacket(DeviceCommand.StartMeasWNegative);
        public static byte[] Stop = DevicePacket.CreateCommandPacket(DeviceCommand.Stop);
        public static byte[] KeepTestAlive = DevicePacket.CreateCommandPacket(DeviceCommand.KeepTestAlive);

        // The sample rate in Hz, 16 bit little-endian
        public static byte[] SampleFreq50Hz = DevicePacket.CreateCommandPacket(DeviceCommand.SetSampFreq, 50, 0);
        public static byte[] SampleFreq100Hz = DevicePacket.CreateCommandPacket(DeviceCommand.SetSampFreq, 100, 0);
        public static byte[] SampleFreq200Hz = DevicePacket.CreateCommandPacket(DeviceCommand.SetSampFreq, 200, 0);
        /// <summary>
        /// The value 400 does not fit in one byte, so it is split low byte first: 400 &amp; 0xFF is
        /// 144 and 400 &gt;&gt; 8 is 1.
        /// </summary>
        public static byte[] SampleFreq400Hz = DevicePacket.CreateCommandPacket(DeviceCommand.SetSampFreq, 400 & 0xFF, 400 >> 8);

        // Zero one channel: 0 and 1 the left and right (inner) channels, 2 and 3 the other two
        public static byte[] ZeroCalLeft = DevicePacket.CreateCommandPacket(DeviceCommand.ZeroCal, 0);
        public static byte[] ZeroCalRight = DevicePacket.CreateCommandPacket(DeviceCommand.ZeroCal, 1);
        public static byte[] ZeroCalLeft1 = DevicePacket.CreateCommandPacket(DeviceCommand.ZeroCal, 2);
        public static byte[] ZeroCalRight1 = DevicePacket.CreateCommandPacket(DeviceCommand.ZeroCal, 3);

        /// <summary>
        /// Each carries one data byte, 1 in the ON packet and 0 in the OFF packet, which makes both
        /// packets seven bytes long.
        /// </summary>
        public static byte[] FlashPwrLEDON = DevicePacket.CreateCommandPacket(DeviceCommand.FlashPwrLED, 1);
        public static byte[] FlashPwrLEDOFF = DevicePacket.CreateCommandPacket(DeviceCommand.FlashPwrLED, 0);
        public static byte[] StartBootMode = DevicePacket.CreateCommandPacket(DeviceCommand.StartBootMode);

        /// <summary>
        /// The bootloader words are sent as plain ASCII, with no STX framing and no checksum.
        /// </summary>
        public static byte[] CHIPID = Encoding.ASCII.GetBytes("CHIPID");
        public static byte[] UPLOAD = Encoding.ASCII.GetBytes("UPLOAD");
        public static byte[] BOOTNEW = Encoding.ASCII.GetBytes("BOOTNEW");
    }
}
