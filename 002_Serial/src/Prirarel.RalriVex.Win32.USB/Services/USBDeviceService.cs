/*
 * Finds attached USB devices that match a fixed vendor and product ID, handshakes with each one
 * over its COM port through a data logger, and keeps only the devices that answer, giving them
 * display names. It also hooks a WPF window's message loop so that Windows device-change messages
 * are raised as added and removed events. The caller must first pass a window that already has a
 * native handle to ListenToUsbDeviceChangeNotification, or those events never fire. The selected
 * device is held here, and every assignment raises DeviceSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Threading.Tasks;
using System.Windows;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Win32.USB.Services
{
    public class USBDeviceService : IUSBDeviceService
    {
        /// <summary>
        /// The vendor and product IDs are passed to USBClass.GetUSBDevice, so only devices with
        /// this pair are listed.
        /// </summary>
        private const uint DevicePID = 3;
        private const uint DeviceVID = 9540;

        private DeviceProperties selectedDevice;
        /// <summary>
        /// This field is set by ListenToUsbDeviceChangeNotification, and the finalizer removes the
        /// hook only when it was set.
        /// </summary>
        private HwndSource source;


        private readonly string instanceId = Guid.NewGuid().ToString();

        public USBDeviceService()
        {
        }

        ~USBDeviceService()
        {
            if (source != null)
            {
                source.RemoveHook(HwndHandler);
            }
        }

        public event EventHandler DeviceSelectionChanged;
        public event EventHandler UsbDeviceAdded;
        public event EventHandler UsbDeviceRemoved;

        /// <summary>
        /// If no HwndSource exists for the window's handle, for example before the window is shown,
        /// nothing is hooked or registered and no USB events are raised.
        /// </summary>
        public void ListenToUsbDeviceChangeNotification(Window window)
        {
            source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (source != null)
            {
                IntPtr winHandle = source.Handle;
                source.AddHook(HwndHandler);
                UsbNotification.RegisterUsbDeviceNotification(winHandle);
            }
        }

        /// <summary>
        /// All devices share one logger and are handshaken one at a time, so the shared
        /// deviceToUpdate always matches the COM port being queried. A null result means an
        /// exception was logged. An empty list means no device was found or none answered.
        /// </summary>
        public async Task<List<DeviceProperties>> ListUSBDevices()
        {
            IDataLogger dataLogger = null;

            // The onDeviceVersion handler reads this variable at event-fire time, so the iteration
            // body can switch the target between devices.
            DeviceProperties deviceToUpdate = null;

            // Named (not inlined) because the finally block below must unsubscribe the SAME delegate
            // instance we subscribed.
            EventHandler<DeviceVersionEventArgs> onDeviceVersion = (sender, args) =>
            {
                // The value is copied once so that a single event applies all of its fields to the
                // same device.
                var target = deviceToUpdate;
                if (target == null)
                {
                    return;
                }

                // Only non-blank values overwrite a field, so values already in DeviceProperties
                // survive a partial reply.
                if (!string.IsNullOrWhiteSpace(args.Version))
                {
                    target.DeviceType = args.Version;
                }

                if (!string.IsNullOrWhiteSpace(args.SerialNumber))
                {
                    target.SerialNumber = args.SerialNumber;
                }

                if (args.AttachmentType.HasValue)
                {
                    target.AttachmentType = args.AttachmentType.Value;
                }
            };

            try
            {
                var devices = new List<DeviceProperties>();
                dataLogger = DataLoggerFactory.GetNew();
                dataLogger.DeviceVersion += onDeviceVersion;

                var usbDevices = new List<USBClass.DeviceProperties>();
                var deviceFound = USBClass.GetUSBDevice(DeviceVID, DevicePID, ref usbDevices, true, null);
                if (deviceFound && usbDevices != null && usbDevices.Count > 0)
                {
                    foreach (var item in usbDevices)
                    {
                        var device = new DeviceProperties(item);
                        devices.Add(device);

                        // The target is set before the handshake so that version events raised
                        // during the await fill in this device and not the previous one.
                        deviceToUpdate = device;

                        dataLogger.SetComPortNumber(device.COMPort);

                        // The await must finish before the next iteration changes deviceToUpdate
                        // and the port number.
                        var deviceHandshakeOk = await dataLogger.GetVersionAndSerialNoAndDeviceType();

                        if (!deviceHandshakeOk)
                        {
                            // A device that fails the handshake is dropped, so the returned list
                            // holds only devices that responded.
                            devices.Remove(device);
                        }
                        else
                        {
                            dataLogger.SetDeviceVersion(device.DeviceVersion);
                            if (device.IsNordBord)
                            {
                                // A serial of "0000" keeps the existing friendly name. Otherwise,
                                // for example, serial 1234 becomes "NBE - 1234".
                                device.SelectDeviceFriendlyName = device.SerialNumber == "0000"
                                    ? device.SelectDeviceFriendlyName : $"NBE - {device.SerialNumber}";
                                device.SelectedDeviceType = $"NORDBORD";
                            }
                            else if (device.IsGroinBar)
                            {
                                device.SelectDeviceFriendlyName = device.SerialNumber == "0000"
                                    ? device.SelectDeviceFriendlyName : $"FFE - {device.SerialNumber}";
                                device.SelectedDeviceType = $"GROINBAR";
                            }

                            device.SelectedDevice = device.SelectDeviceFriendlyName;
                        }
                    }
                }

                return devices;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. Control falls through to the final return null.
                Serilog.Log.Error(ex, "{Action} swallowed an exception", nameof(USBDeviceService) + "." + nameof(ListUSBDevices));
            }
            finally
            {
                // The handler is unsubscribed on every exit path, including the successful return,
                // so the logger holds no reference to this method's locals.
                if (dataLogger != null)
                {
                    dataLogger.DeviceVersion -= onDeviceVersion;
                }
            }

            return null;
        }

        public DeviceProperties SelectedDevice
        {
            get => selectedDevice;
            // The event is raised even when the same device is assigned again.
            set
            {
                selectedDevice = value;
                DeviceSelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            switch (msg)
            {
                // WM_DEVICECHANGE carries the change kind in wParam. Only arrival and
                // removal-complete raise events, and any other kind is ignored.
                case NativeMethods.WM_DEVICECHANGE:
                    int wp = (int)wparam;
                    if (wp == NativeMethods.DBT_DEVICEARRIVAL)
                    {
                        UsbDeviceAdded?.Invoke(this, new EventArgs());
                    }
                    else if (wp == NativeMethods.DBT_DEVICEREMOVECOMPLETE)
                    {
                        UsbDeviceRemoved?.Invoke(this, new EventArgs());
                    }
                    break;
            }

            // The message is left unhandled so that other hooks and default window processing
            // still receive it.
            handled = false;
            return IntPtr.Zero;
        }
    }
}
