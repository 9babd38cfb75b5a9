/*
 * Keeps the list of USB devices whose IsGroinBar is set, and the chosen one, in step with the USB
 * device service and the test context. InitializeDevices re-lists the devices, keeps the current
 * choice if a device with the same serial number and COM port is still present, or else chooses
 * the only device; it runs from InitializeCommand and on every USB added or removed notification.
 * Each change of SelectedDevice is pushed to the service and the context and announced through
 * SelectedDeviceEvent and TestButtonsCanExecuteChangedEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// The device side bar: the ForceFrames found on USB (again when a USB device comes or goes); the one chosen is the
    /// device the tests and trainings use, its attachment tells whether the bar and frame is attached.
    /// </summary>
    internal class DeviceControlViewModel : BindableBase
    {
        private readonly IUSBDeviceService usbDeviceService;
        private readonly IEventAggregator eventAggregator;
        private readonly GroinBarTestContext groinBarTestContext;
        private bool isInitialising;

        public DeviceControlViewModel()
        {
            this.Devices = new ObservableCollection<DeviceProperties>();
            this.SelectedDevice = new ReactiveProperty<DeviceProperties>();
            this.InitializeCommand = new DelegateCommand(this.InitializeDevices);
        }

        public DeviceControlViewModel(IEventAggregator eventAggregator, IUSBDeviceService usbDeviceService, GroinBarTestContext groinBarTestContext) : this()
        {
            this.eventAggregator = eventAggregator;
            this.usbDeviceService = usbDeviceService;
            this.groinBarTestContext = groinBarTestContext;

            // Device selection is only possible when the test is complete
            this.IsDeviceSelectionEnabled = this.groinBarTestContext.ObserveProperty(c => c.IsSelectionEnabled, true).ToReadOnlyReactiveProperty();
            // Starts from the service's current device; the PropertyChanged handler is attached
            // only after this, so this first value is not pushed back out.
            this.SelectedDevice.Value = this.usbDeviceService.SelectedDevice;
            this.SelectedDevice.PropertyChanged += this.SelectedDeviceChanged_Handler;

            // The service listens for USB changes on the current main window; both the added and
            // removed events re-run InitializeDevices.
            this.usbDeviceService.ListenToUsbDeviceChangeNotification(Application.Current.MainWindow);
            this.usbDeviceService.UsbDeviceAdded += this.UsbDeviceChanged_EventHandler;
            this.usbDeviceService.UsbDeviceRemoved += this.UsbDeviceChanged_EventHandler;
        }

        ~DeviceControlViewModel()
        {
            if (this.usbDeviceService != null)
            {
                this.usbDeviceService.UsbDeviceAdded -= this.UsbDeviceChanged_EventHandler;
                this.usbDeviceService.UsbDeviceRemoved -= this.UsbDeviceChanged_EventHandler;
            }
        }

        public ObservableCollection<DeviceProperties> Devices { get; }

        public ReactiveProperty<DeviceProperties> SelectedDevice { get; }

        public ReadOnlyReactiveProperty<bool> IsDeviceSelectionEnabled { get; }

        public bool IsInitialising
        {
            get => this.isInitialising;
            private set => this.SetProperty(ref this.isInitialising, value);
        }

        public ICommand InitializeCommand { get; }

        private async void InitializeDevices()
        {
            // Skips a refresh while one is still awaiting the device list, e.g. a second USB
            // notification arriving during the first, and while the context disables device
            // selection.
            if (this.IsInitialising || !this.IsDeviceSelectionEnabled.Value)
            {
                return;
            }

            try
            {
                this.IsInitialising = true;
                // Only devices flagged IsGroinBar are kept; a null list from the service ends as
                // an empty collection.
                var devices = (await this.usbDeviceService.ListUSBDevices())?.Where(d => d.IsGroinBar).ToList();
                this.Devices.Clear();
                this.Devices.AddRange(devices ?? Enumerable.Empty<DeviceProperties>());

                // keep the chosen device while it is there; the only one is chosen
                var selected = this.Devices.FirstOrDefault(d => d.SerialNumber == this.SelectedDevice.Value?.SerialNumber && d.COMPort == this.SelectedDevice.Value?.COMPort);
                // E.g. if the chosen device is unplugged and exactly one other remains, that one
                // is chosen; with two or none left, the selection becomes null.
                this.SelectedDevice.Value = selected ?? (this.Devices.Count == 1 ? this.Devices.Single() : null);
            }
            finally
            {
                // The flag is cleared even when listing throws, so later refreshes are not
                // blocked.
                this.IsInitialising = false;
            }
        }

        private void UsbDeviceChanged_EventHandler(object sender, EventArgs e)
        {
            this.InitializeDevices();
        }

        private void SelectedDeviceChanged_Handler(object sender, PropertyChangedEventArgs e)
        {
            var device = this.SelectedDevice.Value;
            this.usbDeviceService.SelectedDevice = device;
            // Null when no device is chosen, true only for attachment type BarAndFrame, false for
            // any other type.
            this.groinBarTestContext.IsBarFrameAttached = device == null ? (bool?)null : device.AttachmentType == AttachmentTypeEnum.BarAndFrame;

            this.eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(device?.SelectDeviceFriendlyName);
            // Test buttons are asked to re-check whether they can run after every selection
            // change.
            this.eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
        }
    }
}
