/*
 * Registers a window for USB device notifications by marshalling a device-interface filter into
 * unmanaged memory and passing it to RegisterDeviceNotification.
 */
using System;
using System.Runtime.InteropServices;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// Has Windows send WM_DEVICECHANGE to a window when a USB device arrives or is removed.
    /// </summary>
    public static class UsbNotification
    {
        private static readonly Guid GuidDeviceInterfaceUsbDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var deviceInterface = new NativeMethods.DEV_BROADCAST_DEVICEINTERFACE
            {
                DeviceType = NativeMethods.DBT_DEVTYP_DEVICEINTERFACE,
                ClassGuid = GuidDeviceInterfaceUsbDevice
            };
            // Size must hold the marshalled size of the struct, so it is set after the struct
            // exists and before the struct is copied.
            deviceInterface.Size = Marshal.SizeOf(deviceInterface);

            IntPtr buffer = Marshal.AllocHGlobal(deviceInterface.Size);

            try
            {
                Marshal.StructureToPtr(deviceInterface, buffer, false);
                // Flags 0 marks the recipient as a window handle, so the notifications arrive as
                // WM_DEVICECHANGE messages to that window.
                NativeMethods.RegisterDeviceNotification(windowHandle, buffer, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
