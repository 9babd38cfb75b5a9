/*
 * Names a subset of one-byte packet codes whose values equal those in DeviceCommand, such as 0x1a
 * with GetUniqueID and 0x21 with StartBootMode.
 */
namespace Prirarel.RalriVex.Win32.USB.Serial
{
    public enum SerialPacketType : byte
    {
        VersionRequest = 0,
        VersionResponse = 1,
        HardwareAddressRequest = 0x1a,
        HardwareAddressResponse = 0x1b,
        GetSerialNumberRequest = 0x1d,
        GetSerialNumberResponse = 0x1E,
        EnterBootloaderModeRequest = 0x21,
        FlashPowerLedRequest = 0x23
    }
}
