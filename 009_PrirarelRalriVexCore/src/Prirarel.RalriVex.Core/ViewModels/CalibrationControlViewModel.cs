/*
 * Drives a four-side calibration panel. The user types a value for each paddle side and confirms
 * one side. The view model then sends that value through the data logger as a single calibration
 * point for a device channel, and waits for the logger's completion event. ShowConfirmationCommand
 * records the chosen side, value and channel, and CalibrateCommand consumes them. CalibrationCount
 * acts as the busy flag that blocks new confirmations, calibrations and table reads until
 * CalibrateCompleted, a failure or GiveUp resets it. Calibration tables requested from the logger
 * arrive through its CalibrationTableForChannel event and are appended to a text buffer exposed as
 * Data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class CalibrationControlViewModel : BindableBase, INavigationAware
    {
        private readonly IDataLogger dataLogger;
        private readonly IUSBDeviceService deviceService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Accumulates the text of received calibration tables. It is exposed through Data and
        /// emptied before each table read.
        /// </summary>
        private readonly StringBuilder data;

        private bool isConfirmationVisible;
        private double? outerLeftValue;
        private double? innerLeftValue;
        private double? innerRightValue;
        private double? outerRightValue;
        /// <summary>
        /// value and channel hold the pending point chosen by ShowConfimation and are read by
        /// Calibrate and CanCalibrate. Clear resets both to null, which disables CalibrateCommand.
        /// </summary>
        private double? value;
        private byte? channel;
        private bool isNordBord;
        /// <summary>
        /// Started when a point is sent. CloseConfirmation only waits on it while it is running.
        /// </summary>
        private Stopwatch calibrationTimer;
        private DeviceProperties selectedDevice;
        /// <summary>
        /// Side of the pending or last calibration. Calibrate, GiveUp and CalibrateCompleted use it
        /// to pick which status and progress flags change.
        /// </summary>
        private PaddleSide side;

        /// <summary>
        /// One progress flag per side, true from sending a point until TurnStatus or
        /// TurnStatusAllOff ends it.
        /// </summary>
        private bool isOuterLeftCalibrating;
        private bool isInnerLeftCalibrating;
        private bool isInnerRightCalibrating;
        private bool isOuterRightCalibrating;

        /// <summary>
        /// Per-side outcome: null before any attempt or after TurnStatusAllOff, true after
        /// completion, false after a failure or GiveUp.
        /// </summary>
        private bool? isOuterLeftCalibrationSucceeded;
        private bool? isInnerLeftCalibrationSucceeded;
        private bool? isInnerRightCalibrationSucceeded;
        private bool? isOuterRightCalibrationSucceeded;

        private bool isDataShowing = false;
        /// <summary>
        /// 0 when idle. Calibrate raises it to 1, and failure, completion, GiveUp and
        /// TurnStatusAllOff each put it back to 0.
        /// </summary>
        private int calibrationCount = 0;
        private bool isCalibrationToolVisible = false;
        private bool isMoreToolsVisible = true;

        /// <summary>
        /// Builds the commands only; the constructor that takes services chains here. Each
        /// ObservesProperty makes its command re-query CanExecute when that property raises
        /// PropertyChanged, so button enabling follows the typed values, device selection and busy
        /// state.
        /// </summary>
        public CalibrationControlViewModel()
        {
            data = new StringBuilder();

            TurnStatusAllOff();

            ShowConfirmationCommand = new DelegateCommand<IEnumerable<object>>(ShowConfimation, CanShowConfirmation)
                .ObservesProperty(() => IsDeviceSelected)
                .ObservesProperty(() => InnerLeftValue)
                .ObservesProperty(() => InnerRightValue)
                .ObservesProperty(() => OuterLeftValue)
                .ObservesProperty(() => OuterRightValue)
                .ObservesProperty(() => CalibrationCount);

            CalibrateCommand = new DelegateCommand(Calibrate, CanCalibrate)
                .ObservesProperty(() => IsDeviceSelected)
                .ObservesProperty(() => IsConfirmationVisible)
                .ObservesProperty(() => CalibrationCount);

            ReadCalTableCommand = new DelegateCommand(ReadCalTable, CanReadCalTable)
                .ObservesProperty(() => IsCalibrationToolVisible)
                .ObservesProperty(() => IsDeviceSelected)
                .ObservesProperty(() => CalibrationCount);

            CancelCommand = new DelegateCommand(CloseConfirmation);

            ReevaluateCalibrateButtonCommand = new DelegateCommand(ReevaluateCalibrateButton);

            CloseDataTextBoxCommand = new DelegateCommand(CloseDataTextBox, CanCloseDataTextBox)
                .ObservesProperty(() => IsDataShowing);

            ToggleMoreToolsCommand = new DelegateCommand(ToggleMoreTools);

            GiveUpCommand = new DelegateCommand(GiveUp, CanGiveUp)
                .ObservesProperty(() => CalibrationCount);
        }

        /// <summary>
        /// Takes the device already selected at construction and follows later selection changes.
        /// Logger handlers are attached here and again on each navigation to the view.
        /// </summary>
        public CalibrationControlViewModel(IDataLogger dataLogger, IUSBDeviceService deviceService, IEventAggregator eventAggregator)
            : this()
        {
            this.dataLogger = dataLogger;
            this.deviceService = deviceService;
            this.eventAggregator = eventAggregator;

            SelectedDevice = this.deviceService.SelectedDevice;
            this.deviceService.DeviceSelectionChanged += DeviceService_DeviceSelectionChanged;

            InitializeEventHandler();
        }

        /// <summary>
        /// An instance built with the parameterless constructor has no services, so there is
        /// nothing to detach.
        /// </summary>
        ~CalibrationControlViewModel()
        {
            if (deviceService == null)
            {
                return;
            }

            deviceService.DeviceSelectionChanged -= DeviceService_DeviceSelectionChanged;

            CleanUpEventHandler();
        }

        public bool IsConfirmationVisible
        {
            get => isConfirmationVisible;
            set => SetProperty(ref isConfirmationVisible, value);
        }

        public double? OuterLeftValue
        {
            get => outerLeftValue;
            set => SetProperty(ref outerLeftValue, value);
        }

        public double? InnerLeftValue
        {
            get => innerLeftValue;
            set => SetProperty(ref innerLeftValue, value);
        }

        public double? InnerRightValue
        {
            get => innerRightValue;
            set => SetProperty(ref innerRightValue, value);
        }

        public double? OuterRightValue
        {
            get => outerRightValue;
            set => SetProperty(ref outerRightValue, value);
        }

        public bool IsNordBord
        {
            get => isNordBord;
            set => SetProperty(ref isNordBord, value);
        }

        public DeviceProperties SelectedDevice
        {
            get => selectedDevice;
            // IsDeviceSelected is derived, so its change is raised alongside SelectedDevice for
            // the commands that observe it.
            set => SetProperty(ref selectedDevice, value, () => RaisePropertyChanged(nameof(IsDeviceSelected)));
        }

        public bool IsDeviceSelected => SelectedDevice != null;

        public bool IsOuterLeftCalibrating
        {
            get => isOuterLeftCalibrating;
            private set => SetProperty(ref isOuterLeftCalibrating, value);
        }

        public bool IsInnerLeftCalibrating
        {
            get => isInnerLeftCalibrating;
            private set => SetProperty(ref isInnerLeftCalibrating, value);
        }

        public bool IsInnerRightCalibrating
        {
            get => isInnerRightCalibrating;
            private set => SetProperty(ref isInnerRightCalibrating, value);
        }

        public bool IsOuterRightCalibrating
        {
            get => isOuterRightCalibrating;
            private set => SetProperty(ref isOuterRightCalibrating, value);
        }

        public bool? IsOuterLeftCalibrationSucceeded
        {
            get => isOuterLeftCalibrationSucceeded;
            private set => SetProperty(ref isOuterLeftCalibrationSucceeded, value);
        }

        public bool? IsInnerLeftCalibrationSucceeded
        {
            get => isInnerLeftCalibrationSucceeded;
            private set => SetProperty(ref isInnerLeftCalibrationSucceeded, value);
        }

        public bool? IsInnerRightCalibrationSucceeded
        {
            get => isInnerRightCalibrationSucceeded;
            private set => SetProperty(ref isInnerRightCalibrationSucceeded, value);
        }

        public bool? IsOuterRightCalibrationSucceeded
        {
            get => isOuterRightCalibrationSucceeded;
            private set => SetProperty(ref isOuterRightCalibrationSucceeded, value);
        }

        /// <summary>
        /// Rebuilt from the buffer on every read. ChannelCalTableReceived raises its change after
        /// appending.
        /// </summary>
        public string Data => data.ToString();

        public bool IsDataShowing
        {
            get => isDataShowing;
            set => SetProperty(ref isDataShowing, value);
        }

        public int CalibrationCount
        {
            get => calibrationCount;
            private set => SetProperty(ref calibrationCount, value);
        }

        public bool IsCalibrationToolVisible
        {
            get => isCalibrationToolVisible;
            // Showing or hiding the tool clears the inputs and statuses. When the tool becomes
            // visible, the calibration table is read again.
            set => SetProperty(ref isCalibrationToolVisible, value, () => Refresh());
        }

        public bool IsMoreToolsVisible
        {
            get => isMoreToolsVisible;
            set => SetProperty(ref isMoreToolsVisible, value);
        }

        public ICommand CalibrateCommand { get; }

        public ICommand ShowConfirmationCommand { get; }

        public ICommand ReadCalTableCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand ReevaluateCalibrateButtonCommand { get; }

        public ICommand CloseDataTextBoxCommand { get; }

        public ICommand ToggleMoreToolsCommand { get; }

        public ICommand GiveUpCommand { get; }

        /// <summary>
        /// Handlers are removed before being added, so repeated navigation never leaves
        /// CalibrateCompleted or ChannelCalTableReceived attached twice, which would make each
        /// logger event run twice.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            CleanUpEventHandler();
            InitializeEventHandler();
            Refresh();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            CleanUpEventHandler();
            Clear();
        }

        /// <summary>
        /// The parameter is the view's pair of a side and a DependencyObject whose IsValid(true)
        /// check must also pass; any other element count fails. For example, OuterLeft with a
        /// device selected, an idle state and OuterLeftValue 2.5 gives true only if that check
        /// passes. The combined InnerLeft|InnerRight side and unlisted sides stay false.
        /// </summary>
        private bool CanShowConfirmation(IEnumerable<object> arg)
        {
            if (arg == null || arg.Count() != 2)
            {
                return false;
            }

            if (CalibrationCount != 0)
            {
                return false;
            }

            var side = arg.ElementAtOrDefault(0) as PaddleSide?;
            var contentPresenter = arg.ElementAtOrDefault(1) as DependencyObject;

            var result = false;

            if (!side.HasValue || !IsDeviceSelected)
            {
                return result;
            }

            switch (side.Value)
            {
                case PaddleSide.OuterLeft:
                    result = OuterLeftValue.HasValue;
                    break;
                case PaddleSide.InnerLeft:
                    result = InnerLeftValue.HasValue;
                    break;
                case PaddleSide.InnerRight:
                    result = InnerRightValue.HasValue;
                    break;
                case PaddleSide.OuterRight:
                    result = OuterRightValue.HasValue;
                    break;
                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }

            result &= contentPresenter.IsValid(true);

            return result;
        }

        /// <summary>
        /// Only reached when CanShowConfirmation allowed it, so the side is present and its value
        /// is set. All status flags are reset first, so earlier outcomes disappear when a new
        /// confirmation opens.
        /// </summary>
        private void ShowConfimation(IEnumerable<object> arg)
        {
            var side = arg.ElementAtOrDefault(0) as PaddleSide?;

            TurnStatusAllOff();
            IsConfirmationVisible = true;
            this.side = side.Value;

            // The outer sides use channels 0 and 3. The inner sides use 1 and 2, or 0 and 1 when
            // IsNordBord is true, so in that case InnerLeft shares channel 0 with OuterLeft. The
            // combined side leaves value and channel as they were.
            switch (this.side)
            {
                case PaddleSide.OuterLeft:
                    value = OuterLeftValue.Value;
                    channel = 0;
                    break;
                case PaddleSide.InnerLeft:
                    value = InnerLeftValue.Value;
                    channel = (byte)(IsNordBord == true ? 0 : 1);
                    break;
                case PaddleSide.InnerRight:
                    value = InnerRightValue.Value;
                    channel = (byte)(IsNordBord == true ? 1 : 2);
                    break;
                case PaddleSide.OuterRight:
                    value = OuterRightValue.Value;
                    channel = 3;
                    break;
                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }
        }

        private bool CanCalibrate()
        {
            return value.HasValue
                && channel.HasValue
                && IsDeviceSelected
                && CalibrationCount == 0;
        }

        /// <summary>
        /// Returns early if a calibration is already pending, even when invoked outside the
        /// command. The count is raised before any logger call, so CanShowConfirmation,
        /// CanReadCalTable and CanCalibrate turn false at once. The channel's table is cleared
        /// before the new point is added, and the outcome arrives later through the logger's
        /// CalibrationComplete event.
        /// </summary>
        private void Calibrate()
        {
            if (CalibrationCount != 0)
            {
                return;
            }

            CalibrationCount++;

            try
            {
                Log.Information("{Class}.{Method}: Side={side}, Channel={channel}, MVV={mvv}",
                    nameof(CalibrationControlViewModel), nameof(Calibrate), side, channel, value);

                dataLogger.SetComPortNumber(deviceService.SelectedDevice.COMPort); // as ReadCalTableShow: the logger may not have the port yet
                dataLogger.ClearCalibrationTable(channel.Value);
                dataLogger.AddCalcPointDirect(value.Value, channel.Value);

                calibrationTimer = new Stopwatch();
                calibrationTimer.Start();

                TurnCircularProgress(side);
            }
            catch (Exception x)
            {
                // A failure marks the side as failed, ends its progress flag, frees the busy state
                // and publishes a CalibrateFailed popup carrying the message, side, channel and
                // value.
                Log.Error(x, "{Class}.{Method} failed.", nameof(CalibrationControlViewModel), nameof(Calibrate));

                TurnStatus(side, false);
                CalibrationCount = 0;

                eventAggregator.GetEvent<LeftBarPopupEvent>()
                    .Publish(("CalibrateFailed", true, null, new object[] { x.Message, side, channel, value }));
            }
            finally
            {
                // Hides the confirmation after both success and failure.
                CloseConfirmation();
            }
        }

        private bool CanReadCalTable() => IsDeviceSelected && CalibrationCount == 0;

        /// <summary>
        /// With show false, the data box is hidden before reading. With show true, it is shown
        /// after the request even when the logger threw, because exceptions are swallowed. Without
        /// a selected device the method returns early, so the visibility stays as it was.
        /// </summary>
        private void ReadCalTableShow(bool show)
        {
            if (!show)
            {
                IsDataShowing = false;
            }

            data.Clear();
            try
            {
                if (deviceService?.SelectedDevice == null)
                    return;

                dataLogger.SetComPortNumber(deviceService.SelectedDevice.COMPort);
                dataLogger.SetDeviceVersion(deviceService.SelectedDevice.DeviceVersion);
                // Only channel 0 is requested here. Tables the logger reports come back through
                // ChannelCalTableReceived, which fills the buffer that was just cleared.
                dataLogger.GetCalibrationTable(0);
            }
            catch (Exception)
            {
            }
            if (show)
            {
                IsDataShowing = true;
            }
        }

        private void ReadCalTable() => ReadCalTableShow(true);

        /// <summary>
        /// The view-side validity checked by CanShowConfirmation is not an observed property, so
        /// the view calls this to make the confirmation button re-evaluate.
        /// </summary>
        private void ReevaluateCalibrateButton() => ((DelegateCommand<IEnumerable<object>>)ShowConfirmationCommand).RaiseCanExecuteChanged();

        /// <summary>
        /// If the timer is running, it waits the elapsed time minus 500 ms before stopping the
        /// timer: 1200 ms elapsed waits 700 ms, and under 500 ms waits nothing. Being async void,
        /// callers move on before the confirmation is hidden whenever a delay happens.
        /// </summary>
        private async void CloseConfirmation()
        {
            if (calibrationTimer?.IsRunning == true)
            {
                var remainingMs = (int)(calibrationTimer.ElapsedMilliseconds - 500);
                if (remainingMs > 0)
                {
                    await Task.Delay(remainingMs);
                }
                calibrationTimer.Stop();
            }

            IsConfirmationVisible = false;
        }

        private bool CanCloseDataTextBox() => IsDataShowing;

        private void CloseDataTextBox() => IsDataShowing = false;

        /// <summary>
        /// Abandons the pending calibration without any logger call. It marks the side failed,
        /// frees the busy state and publishes CalibrateFailed with "Cancelled" as the message.
        /// </summary>
        private void GiveUp()
        {
            TurnStatus(side, false);
            CalibrationCount = 0;

            eventAggregator.GetEvent<LeftBarPopupEvent>()
                .Publish(("CalibrateFailed", true, null, new object[] { "Cancelled", side, channel, value }));
        }

        private bool CanGiveUp() => CalibrationCount != 0;

        /// <summary>
        /// A new device clears the inputs and statuses and, if the tool is visible, reloads the
        /// table for that device.
        /// </summary>
        private void DeviceService_DeviceSelectionChanged(object sender, EventArgs e)
        {
            SelectedDevice = deviceService.SelectedDevice;
            Refresh();
        }

        /// <summary>
        /// The work is posted to the application dispatcher, so the buffer changes and the
        /// PropertyChanged for Data happen on the UI thread. Each table adds a Channel= line, a
        /// Calibration Data= line, one indented line per calibration point and a blank line.
        /// </summary>
        private void ChannelCalTableReceived(object sender, CalibrationTable calTable)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                data.AppendLine($"Channel={calTable.Channel}");
                data.AppendLine("Calibration Data=");
                data.AppendLine(string.Join(Environment.NewLine, calTable.Calibrations.Select(c =>
                    $"  ADC={c.AcdValue}, Cal={c.CalValue}, Mvv={c.MVV}, MvvRounded={c.MvvRounded}")));
                data.AppendLine();

                RaisePropertyChanged(nameof(Data));

                Log.Information("{ChannelCalTableReceived}" + Environment.NewLine + "{Data}",
                    nameof(ChannelCalTableReceived), Data);
            }));
        }

        /// <summary>
        /// Posted to the dispatcher like the table handler. The side's status becomes true, the
        /// busy state clears and a CalibrateCompleted popup is published. Two seconds later the
        /// table is read and shown again.
        /// </summary>
        private void CalibrateCompleted(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (CalibrationCount == 0)
                {
                    return; // answered already: the logger also reports the table's clearing, sent just before the point
                }

                CloseConfirmation();

                TurnStatus(side);
                CalibrationCount = 0;

                Log.Information("Calibration Completed for {side} ({channel}) with MVV value {value}", side, channel, value);

                eventAggregator.GetEvent<LeftBarPopupEvent>()
                    .Publish(("CalibrateCompleted", true, null, new object[] { side, channel, value }));

                // Hidden here so the box reopens with the fresh table once ReadCalTable runs.
                IsDataShowing = false;

                await Task.Delay(2000);

                ReadCalTable();
            }));
        }

        private void ToggleMoreTools()
        {
            IsMoreToolsVisible = !IsMoreToolsVisible;
        }

        /// <summary>
        /// Sets the progress flag of one side. The combined side and unlisted sides change nothing.
        /// </summary>
        private void TurnCircularProgress(PaddleSide side, bool value = true)
        {
            switch (side)
            {
                case PaddleSide.OuterLeft:
                    IsOuterLeftCalibrating = value;
                    break;
                case PaddleSide.InnerLeft:
                    IsInnerLeftCalibrating = value;
                    break;
                case PaddleSide.InnerRight:
                    IsInnerRightCalibrating = value;
                    break;
                case PaddleSide.OuterRight:
                    IsOuterRightCalibrating = value;
                    break;
                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }
        }

        /// <summary>
        /// Records the outcome for one side and always ends that side's progress flag, so callers
        /// need not do both.
        /// </summary>
        private void TurnStatus(PaddleSide side, bool success = true)
        {
            switch (side)
            {
                case PaddleSide.OuterLeft:
                    IsOuterLeftCalibrationSucceeded = success;
                    break;
                case PaddleSide.InnerLeft:
                    IsInnerLeftCalibrationSucceeded = success;
                    break;
                case PaddleSide.InnerRight:
                    IsInnerRightCalibrationSucceeded = success;
                    break;
                case PaddleSide.OuterRight:
                    IsOuterRightCalibrationSucceeded = success;
                    break;
                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }

            TurnCircularProgress(side, false);
        }

        /// <summary>
        /// Also sets CalibrationCount to 0, so calling it ends the busy state.
        /// </summary>
        private void TurnStatusAllOff()
        {
            IsOuterLeftCalibrating = false;
            IsInnerLeftCalibrating = false;
            IsInnerRightCalibrating = false;
            IsOuterRightCalibrating = false;

            IsOuterLeftCalibrationSucceeded = null;
            IsInnerLeftCalibrationSucceeded = null;
            IsInnerRightCalibrationSucceeded = null;
            IsOuterRightCalibrationSucceeded = null;

            CalibrationCount = 0;
        }

        /// <summary>
        /// Paired with CleanUpEventHandler. Both assume dataLogger is set, which holds only for the
        /// constructor that takes services.
        /// </summary>
        private void InitializeEventHandler()
        {
            dataLogger.CalibrationComplete += CalibrateCompleted;
            dataLogger.CalibrationTableForChannel += ChannelCalTableReceived;
        }

        private void CleanUpEventHandler()
        {
            dataLogger.CalibrationComplete -= CalibrateCompleted;
            dataLogger.CalibrationTableForChannel -= ChannelCalTableReceived;
        }

        /// <summary>
        /// By default it clears first. Every call shown uses the default.
        /// </summary>
        private void Refresh(bool clear = true)
        {
            if (clear)
            {
                Clear();
            }

            if (IsCalibrationToolVisible)
            {
                ReadCalTable();
            }
        }

        /// <summary>
        /// Nulls value and channel so CalibrateCommand stays disabled until a side is confirmed
        /// again.
        /// </summary>
        private void Clear()
        {
            IsConfirmationVisible = false;
            value = null;
            channel = null;

            OuterLeftValue = null;
            InnerLeftValue = null;
            InnerRightValue = null;
            OuterRightValue = null;
            TurnStatusAllOff();
        }
    }
}
