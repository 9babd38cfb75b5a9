/*
 * Declares the user32 call and the structure needed to ask Windows for device-interface arrival
 * and removal messages.
 */
using System;
using System.Runtime.InteropServices;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// Windows device notifications (user32); not called on other systems.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// WM_DEVICECHANGE carries DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE in its wParam, and
        /// DBT_DEVTYP_DEVICEINTERFACE selects the filter kind.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            /// <summary>
            /// Name holds only the first character of the variable-length name; a filter that is
            /// only registered needs no name.
            /// </summary>
            public short Name;
        }
    }
}
