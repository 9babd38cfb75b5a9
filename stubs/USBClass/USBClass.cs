// Stands in for USBClass, the outside USB discovery class that USBDeviceService calls (not served by NuGet here).
// It lists the serial ports of the USB devices with the given VID/PID that this system shows in /sys/class/tty
// (Linux), and the ports named in the appSettings setting "DevicePorts" (';'-separated, e.g. the port the
// stand-in device in stubs/Device prints).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Prirarel.RalriVex.Win32.USB
{
    public static class USBClass
    {
        public class DeviceProperties
        {
            public string FriendlyName { get; set; }

            public string DeviceDescription { get; set; }

            public string COMPort { get; set; }
        }

        public static bool GetUSBDevice(uint vendorId, uint productId, ref List<DeviceProperties> devices, bool getCOMPort, uint? interfaceNumber)
        {
            devices = devices ?? new List<DeviceProperties>();

            const string ttyFolder = "/sys/class/tty";
            var usbPorts = Directory.Exists(ttyFolder)
                ? Directory.GetDirectories(ttyFolder).Where(tty => IsUsbDevice(tty, vendorId, productId)).Select(tty => "/dev/" + Path.GetFileName(tty))
                : Enumerable.Empty<string>();

            var settingPorts = (ConfigurationManager.AppSettings["DevicePorts"] ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(port => port.Trim());

            foreach (var port in usbPorts.Concat(settingPorts).Distinct())
            {
                devices.Add(new DeviceProperties
                {
                    FriendlyName = $"USB Serial Device ({port})",
                    DeviceDescription = "USB Serial Device",
                    COMPort = port
                });
            }

            return devices.Count > 0;
        }

        // The tty's device folder lies in the USB interface (ttyACM) or below it (ttyUSB): the USB device above holds idVendor/idProduct
        private static bool IsUsbDevice(string ttyFolder, uint vendorId, uint productId)
        {
            var deviceFolder = Path.Combine(ttyFolder, "device");

            if (!Directory.Exists(deviceFolder))
            {
                return false;
            }

            for (var folder = new DirectoryInfo(deviceFolder).ResolveLinkTarget(true)?.FullName ?? deviceFolder; folder != null; folder = Path.GetDirectoryName(folder))
            {
                var vendorFile = Path.Combine(folder, "idVendor");
                var productFile = Path.Combine(folder, "idProduct");

                if (File.Exists(vendorFile) && File.Exists(productFile))
                {
                    return uint.Parse(File.ReadAllText(vendorFile).Trim(), NumberStyles.HexNumber) == vendorId
                        && uint.Parse(File.ReadAllText(productFile).Trim(), NumberStyles.HexNumber) == productId;
                }
            }

            return false;
        }
    }
}
