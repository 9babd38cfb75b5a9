namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// The attachment a device reports (AnsDeviceType, 0 to 3), kept as the int that
    /// DeviceProperties.AttachmentType and the data logger's attachment parameter use.
    /// </summary>
    public static class AttachmentTypeEnum
    {
        public const int BarOnly = 0;
        public const int BarAndFrame = 1;
    }
}
