namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// A device found on a USB serial port, completed by its handshake (version, serial number, attachment).
    /// </summary>
    public class DeviceProperties
    {
        public DeviceProperties(USBClass.DeviceProperties usbDevice)
        {
            COMPort = usbDevice.COMPort;
            DeviceDescription = usbDevice.DeviceDescription;
            SelectDeviceFriendlyName = usbDevice.FriendlyName;
            DeviceImage = "USB";
        }

        public string COMPort { get; set; }

        public string DeviceDescription { get; set; }

        public string DeviceId { get; set; }

        public string DeviceImage { get; set; }

        /// <summary>
        /// The version string the device answered (NORD... or GBAR...).
        /// </summary>
        public string DeviceType { get; set; }

        public string SerialNumber { get; set; }

        public int AttachmentType { get; set; }

        public string SelectDeviceFriendlyName { get; set; }

        public string SelectedDeviceType { get; set; }

        public string SelectedDevice { get; set; }

        public DeviceVersion DeviceVersion => DeviceVersion.Parse(DeviceType);

        public bool IsNordBord => DeviceType?.Contains("NORD") == true;

        public bool IsGroinBar => DeviceType?.Contains("GBAR") == true;
    }
}
