/*
 * Lists USB devices asynchronously and holds the selected one. Once given a WPF Window to listen
 * on, it raises events when devices are added or removed or the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Prirarel.RalriVex.Win32.USB.Services
{
    public interface IUSBDeviceService
    {
        Task<List<DeviceProperties>> ListUSBDevices();
        DeviceProperties SelectedDevice { get; set; }

        void ListenToUsbDeviceChangeNotification(Window window);

        event EventHandler DeviceSelectionChanged;
        event EventHandler UsbDeviceAdded;
        event EventHandler UsbDeviceRemoved;
    }
}
