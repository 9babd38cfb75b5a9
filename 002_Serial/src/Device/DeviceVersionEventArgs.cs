using System;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// One answer of the handshake: the version string, the serial number or the attachment type.
    /// </summary>
    public class DeviceVersionEventArgs : EventArgs
    {
        public string Version { get; set; }

        public string SerialNumber { get; set; }

        public int? AttachmentType { get; set; }

        public string COMPort { get; set; }

        public string BLEDeviceId { get; set; }

        public DeviceVersion DeviceVersion => DeviceVersion.Parse(Version);
    }
}
