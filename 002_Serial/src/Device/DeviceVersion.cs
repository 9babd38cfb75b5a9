/*
 * Pulls the firmware version out of a device's version string and keeps no other part of that
 * string.
 */
using System;
using System.Linq;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// The versions named in the device's version string, e.g. "NORDBORD HW2R0 FW1R1".
    /// </summary>
    public class DeviceVersion
    {
        public VersionNumber FirmwareVersion { get; set; }

        public static DeviceVersion Parse(string version)
        {
            // Null, empty or blank input yields null rather than a Zero version.
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            // Splits on space, dash and underscore and takes the first piece that starts with FW
            // in any case; "NORDBORD HW2R0 FW1R1" gives "FW1R1", which parses as 1.1.
            var firmware = version.Split(' ', '-', '_').FirstOrDefault(part => part.StartsWith("FW", StringComparison.OrdinalIgnoreCase));

            return new DeviceVersion
            {
                FirmwareVersion = firmware == null ? VersionNumber.Zero : VersionNumber.Parse(firmware)
            };
        }
    }
}
