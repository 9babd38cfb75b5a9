/*
 * Keeps a list of detected NordBord devices in step with the USB service and lets the user pick
 * one for a test. The full constructor hooks the service's add and remove notifications to
 * CheckInitializeDevices. That method refuses to start while a refresh is running; otherwise it
 * runs InitializeDevices, which lists USB devices, diffs them against Devices by device type and
 * serial number, and auto-selects a lone device. Selection changes go back to the USB service and
 * out through the event aggregator, while NordBordTestContext decides whether a refresh may run.
 * DeviceItemViewModel wraps one DeviceProperties for display and writes the bar-and-frame choice
 * back into it.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;
using Prirarel.RalriVex.Win32.USB.Services.Extensions;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class DeviceControlViewModel : BindableBase
    {
        // Devices
        private readonly IUSBDeviceService usbDeviceService;
        // Event Service
        private readonly IEventAggregator eventAggregator;
        // Region Manager
        private readonly IRegionManager regionManager;
        // NordBord Test Context
        private readonly NordBordTestContext nordBordTestContext;
        /// <summary>
        /// Set before the first await of a refresh and cleared in its finally block;
        /// CheckInitializeDevices reads it to turn away overlapping refreshes.
        /// </summary>
        private bool isInitialising;
        /// <summary>
        /// True only while UsbDeviceAdded_EventHandler runs its delay-and-retry loop, so further
        /// add notifications are ignored during that time.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Number of all USB devices in the last listing, counted before filtering to NordBord
        /// devices; the add handler compares it with a snapshot to see that a listing returned a
        /// different result.
        /// </summary>
        private int rawDeviceCount;

        public DeviceControlViewModel()
        {
            SearchText = new ReactiveProperty<string>();
            InitializeCommand = new DelegateCommand(() =>
            {
                CheckInitializeDevices();
            });

            AddCommand = new DelegateCommand(AddDevice);

            Devices = new ReactiveProperty<ObservableCollection<DeviceItemViewModel>>(new ObservableCollection<DeviceItemViewModel>(), ReactivePropertyMode.Default);
            SelectedDevice = new ReactiveProperty<DeviceItemViewModel>();

            // Recomputed on each SearchText change; the result is a new filtered collection, or
            // Devices itself when there is no search text.
            FilteredDevices = SearchText
                .Select(s =>
                {
                    // IsNullOrWhiteSpace already covers the empty case, so blank or
                    // whitespace-only text shows the whole list.
                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s))
                    {
                        // Both sides are lowercased, so the match ignores case: "bord" matches a
                        // device named "NordBord".
                        var query = Devices.Value.Where(d =>
                          d.Name.ToLower().Contains(s.ToLower()));
                        return new ObservableCollection<DeviceItemViewModel>(query);
                    }

                    // Returns the same collection instance as Devices, so later adds and removes
                    // show in the list without re-filtering.
                    return Devices.Value;
                })
                .ToReadOnlyReactiveProperty();

            // ReactiveProperty raises PropertyChanged when Value changes, so every selection
            // change reaches SelectedDeviceChanged_Handler.
            SelectedDevice.PropertyChanged += SelectedDeviceChanged_Handler;

        }

        public DeviceControlViewModel(
            IEventAggregator eventAggregator,
            IUSBDeviceService usbDeviceService,
            IRegionManager regionManager,
            NordBordTestContext nordBordTestContext) : this()
        {
            this.eventAggregator = eventAggregator;
            this.usbDeviceService = usbDeviceService;
            this.regionManager = regionManager;
            this.nordBordTestContext = nordBordTestContext;

            if (this.usbDeviceService != null)
            {
                if (this.usbDeviceService.SelectedDevice != null)
                {
                    SelectedDevice.Value = Devices.Value.FirstOrDefault(d => d.Model == this.usbDeviceService.SelectedDevice);
                }

                // Reads Application.Current.MainWindow at construction time to hook the
                // device-change notifications.
                this.usbDeviceService.ListenToUsbDeviceChangeNotification(System.Windows.Application.Current.MainWindow);

                this.usbDeviceService.UsbDeviceAdded += UsbDeviceAdded_EventHandler;
                this.usbDeviceService.UsbDeviceRemoved += UsbDeviceRemoved_EventHandler;
            }

            // Device selection is only possible when the test is complete
            IsDeviceSelectionEnabled = this.nordBordTestContext
                .ObserveProperty(t => t.IsSelectionEnabled, true)
                .ToReadOnlyReactiveProperty();
        }

        /// <summary>
        /// Detaches the USB and selection handlers when the object is finalized.
        /// </summary>
        ~DeviceControlViewModel()
        {
            if (usbDeviceService != null)
            {
                usbDeviceService.UsbDeviceAdded -= UsbDeviceAdded_EventHandler;
                usbDeviceService.UsbDeviceRemoved -= UsbDeviceRemoved_EventHandler;
            }

            SelectedDevice.PropertyChanged -= SelectedDeviceChanged_Handler;
        }

        public ReactiveProperty<string> SearchText { get; private set; }

        public ReactiveProperty<ObservableCollection<DeviceItemViewModel>> Devices { get; private set; }

        public ReadOnlyReactiveProperty<ObservableCollection<DeviceItemViewModel>> FilteredDevices { get; private set; }

        public ReactiveProperty<DeviceItemViewModel> SelectedDevice { get; private set; }

        public ReadOnlyReactiveProperty<bool> IsDeviceSelectionEnabled { get; private set; }

        public bool IsInitialising
        {
            get => isInitialising;
            // IsActive's getter also reads isInitialising, so a change here must raise IsActive as
            // well to keep bindings current.
            private set => SetProperty(ref isInitialising, value, () => RaisePropertyChanged(nameof(IsActive)));
        }

        public bool IsActive
        {
            // Reports true while either the add handler's loop or a refresh is running.
            get => isActive || isInitialising;
            private set => SetProperty(ref isActive, value);
        }

        public System.Windows.Input.ICommand InitializeCommand { get; private set; }

        public System.Windows.Input.ICommand AddCommand
        {
            get; private set;
        }

        /// <summary>
        /// Returns false when a refresh is already running. True means a refresh was started, not
        /// that it finished.
        /// </summary>
        private bool CheckInitializeDevices()
        {
            if (isInitialising)
            {
                return false;
            }

            // InitializeDevices is async void, so this call returns at its first await while the
            // refresh goes on.
            InitializeDevices();
            
            return true;
        }

        private async void InitializeDevices()
        {
            try
            {
                // Set before any await so a call arriving during the listing sees it; the finally
                // block clears it on every exit, including the early returns.
                IsInitialising = true;

                // While the test context disables selection, no listing happens and Devices stays
                // as it was.
                if (!IsDeviceSelectionEnabled.Value)
                {
                    return;
                }

                var usbDevices = await usbDeviceService.ListUSBDevices();
                // A null listing counts as zero.
                rawDeviceCount = usbDevices?.Count ?? 0;

                var devicePropertiesList = usbDevices?.Where(d => d.IsNordBord).ToList();

                // With no NordBord devices found, the list is emptied. The selection and the test
                // flags are reset only if a device was selected.
                if (devicePropertiesList == null || !devicePropertiesList.Any())
                {
                    Devices.Value.Clear();

                    if (SelectedDevice.Value != null)
                    {
                        SelectedDevice.Value = null;
                        nordBordTestContext.IsTestRunning = false;
                        nordBordTestContext.IsSelectionEnabled = true;
                    }

                    // Small delay to allow the UI to update
                    await Task.Delay(200);
                    return;
                }

                // Starts with every detected device; the loop below drops those already in
                // Devices, leaving only new ones. Example: Devices holds A and B and the scan
                // finds B and C, so this ends as [C].
                var devicesToRemove = new List<DeviceProperties>(devicePropertiesList);
                // Starts with the models currently shown; the next loop drops every one still
                // detected, leaving the vanished ones. In the A,B / B,C example this ends as [A].
                var existingDevices = new List<DeviceProperties>(Devices.Value.Select(d => d.Model).ToList());

                foreach (var existingDevice in Devices.Value)
                {
                    var i = 0;

                    // The index advances only when nothing was removed, because Remove shifts
                    // later items down. All duplicates of a match are dropped.
                    while (i < devicesToRemove.Count)
                    {
                        var otherDevice = devicesToRemove[i];

                        if (otherDevice.DeviceType == existingDevice.Model.DeviceType &&
                            otherDevice.SerialNumber == existingDevice.Model.SerialNumber)
                        {
                            devicesToRemove.Remove(otherDevice);
                        }
                        else
                        {
                            i += 1;
                        }
                    }
                }

                foreach (var deviceProperties in devicePropertiesList)
                {
                    var i = 0;

                    while (i < existingDevices.Count)
                    {
                        var existingDevice = existingDevices[i];

                        if (existingDevice.DeviceType == deviceProperties.DeviceType &&
                            existingDevice.SerialNumber == deviceProperties.SerialNumber)
                        {
                            existingDevices.Remove(existingDevice);
                        }
                        else
                        {
                            i += 1;
                        }
                    }
                }

                // Remove any devices which are no longer present
                if (existingDevices.Any())
                {
                    // existingDevices holds the same Model objects taken from Devices, so
                    // comparing Model finds the matching item. The break stops after the first
                    // match.
                    foreach (var removed in existingDevices)
                    {
                        for (var i = 0; i < Devices.Value.Count; i += 1)
                        {
                            var remDevice = Devices.Value[i];
                            if (remDevice.Model == removed)
                            {
                                Devices.Value.Remove(remDevice);
                                break;
                            }
                        }
                    }
                }

                // Add new devices
                if (devicesToRemove.Any())
                {
                    // Wraps each new DeviceProperties in a fresh DeviceItemViewModel.
                    Devices.Value.AddRange(DeviceItemViewModel.ToViewModel(devicesToRemove));
                }

                if (SelectedDevice.Value != null)
                {
                    // Keeps the selection when any remaining device has the same Name. Otherwise
                    // it clears the selection and resets the test flags, as in the empty case.
                    if (Devices.Value?.Any(d => d?.Name?.Equals(SelectedDevice.Value.Name) == true) != true)
                    {
                        SelectedDevice.Value = null;
                        nordBordTestContext.IsTestRunning = false;
                        nordBordTestContext.IsSelectionEnabled = true;
                    }
                }

                // A single device is selected automatically, which runs the selection handler.
                if (Devices.Value.Count == 1)
                {
                    SelectedDevice.Value = Devices.Value.FirstOrDefault();
                }

                // With several devices, the user must be able to choose, so selection is enabled.
                if (Devices.Value.Count > 1)
                {
                    nordBordTestContext.IsSelectionEnabled = true;
                }
            }
            finally
            {
                IsInitialising = false;
            }
        }

        /// <summary>
        /// Ignores the notification while its own loop or a refresh is active. After a 3-second
        /// pause it runs one refresh, then polls every 500 ms. It stops as soon as rawDeviceCount
        /// differs from the snapshot, or once four more refreshes have actually started.
        /// </summary>
        private async void UsbDeviceAdded_EventHandler(object sender, EventArgs e)
        {
            if (IsActive)
            {
                return;
            }

            try
            {
                IsActive = true;
                // Snapshot taken before any refresh. Example: the snapshot is 5; when a listing
                // later returns 6 devices, the next poll returns early.
                var count = rawDeviceCount;

                await Task.Delay(3000);
                CheckInitializeDevices();

                var attemptCount = 1;

                while (attemptCount < 5)
                {
                    await Task.Delay(500);

                    if (rawDeviceCount != count)
                    {
                        return;
                    }

                    // Counts only attempts that started a refresh, so polls made while a refresh
                    // is still busy do not use up the four retries.
                    if (CheckInitializeDevices())
                    {
                        attemptCount += 1;
                    }
                }
            }
            finally
            {
                IsActive = false;
            }
        }
        
        /// <summary>
        /// Starts a single refresh at once; it is ignored if a refresh is already running.
        /// </summary>
        private void UsbDeviceRemoved_EventHandler(object sender, EventArgs e)
        {
            CheckInitializeDevices();
        }
        
        /// <summary>
        /// Gives the USB service the selected model, or null when nothing is selected. Then it
        /// publishes the device's friendly name and a test-button update so dependent views can
        /// react.
        /// </summary>
        private void SelectedDeviceChanged_Handler(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (usbDeviceService != null)
            {
                usbDeviceService.SelectedDevice = SelectedDevice.Value?.Model;
            }

            // Publish an event that can then update the score board view model with the device type
            eventAggregator?.GetEvent<SelectedDeviceEvent>().Publish(SelectedDevice.Value?.Model.SelectDeviceFriendlyName);
            
            eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
        }

        

        /// <summary>
        /// Shows the DeviceAddControl view in the left sidebar region.
        /// </summary>
        private void AddDevice()
        {
            regionManager.RequestNavigate("LeftSideBarRegion", "DeviceAddControl");
        }
    }

    /// <summary>
    /// Display wrapper for one DeviceProperties; Model exposes the wrapped object itself, so
    /// changes made here reach the shared instance.
    /// </summary>
    public class DeviceItemViewModel : BindableBase
    {
        private DeviceProperties deviceProperties;
        private string name;
        private Connection connection;
        private string imageSource;
        private bool isAttachedToBarAndFrame;

        public DeviceItemViewModel()
        { }

        public DeviceItemViewModel(DeviceProperties deviceProperties) : this()
        {
            this.deviceProperties = deviceProperties;
            InitializeData(deviceProperties);
        }

        public string Name
        {
            // Falls back to the model's friendly name when no name was set.
            get => name ?? deviceProperties.SelectDeviceFriendlyName;
            set => SetProperty(ref name, value);
        }

        public Connection Connection
        {
            get => connection;
            set => SetProperty(ref connection, value);
        }

        public string ImageSource
        {
            get => imageSource;
            set => SetProperty(ref imageSource, value);
        }

        public DeviceProperties Model => deviceProperties;

        public bool IsAttachedToBarAndFrame
        {
            get => isAttachedToBarAndFrame;
            set
            {
                SetProperty(ref isAttachedToBarAndFrame, value);
                if (Model != null)
                {
                    // Any value other than true writes BarOnly into the model.
                    Model.AttachmentType = value ? AttachmentTypeEnum.BarAndFrame : AttachmentTypeEnum.BarOnly;
                }
            }
        }

        /// <summary>
        /// Convert from DeviceProperties to ViewModel
        /// </summary>
        public static IEnumerable<DeviceItemViewModel> ToViewModel(IEnumerable<DeviceProperties> devicePropertiesList)
        {
            if (devicePropertiesList == null)
            {
                return null;
            }

            // The Select is lazy, so each enumeration builds new view model instances.
            return devicePropertiesList.Any()
                ? devicePropertiesList.Select(d => new DeviceItemViewModel(d))
                : new List<DeviceItemViewModel>().AsEnumerable();
        }

        public override string ToString()
        {
            // Prefers a non-empty explicit name, then the model's friendly name, otherwise null.
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            if (deviceProperties != null)
            {
                return deviceProperties.SelectDeviceFriendlyName;
            }

            return null;
        }

        private void InitializeData(DeviceProperties deviceProperties)
        {
            this.deviceProperties = deviceProperties;

            // Only an image path containing "usb", in any case, sets the USB connection and image;
            // other devices keep the default Connection and no image.
            if (deviceProperties?.DeviceImage?.ToLower().Contains("usb") == true)
            {
                Connection = Connection.USB;
                ImageSource = @"pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/USB.png";
            }

            Name = deviceProperties?.SelectDeviceFriendlyName;

            // This goes through the setter, so it writes back to the model: any attachment type
            // other than BarAndFrame becomes BarOnly.
            IsAttachedToBarAndFrame = deviceProperties?.AttachmentType == AttachmentTypeEnum.BarAndFrame;
        }


    }
}
