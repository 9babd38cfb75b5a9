/*
 * Drives the start/pause, zero, finish, discard and upload buttons of a force test screen, along
 * with the controls for pending uploads. Each button action publishes a TestButtonEvent carrying
 * its id, and other components act on it. Whether a button is enabled comes from can-execute
 * checks that read a shared training context, the athlete context and the USB device service.
 * These checks are re-evaluated when observed properties change, when the context reports
 * IsTestRunning, when raw results change, and when a TestButtonsCanExecuteChangedEvent triggers
 * UpdatePreCondition. Pending counts from two uploader services are summed into one reactive
 * value, which drives completion popups and the restart and delete commands.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.GroinBar.Properties;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// View Model for the test buttons.
    /// </summary>
    internal class TestButtonsControlViewModel : BindableBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestButtonsControlViewModel"/> class.
        /// </summary>
        public TestButtonsControlViewModel()
        {
            // Starts false, so every command gated on the precondition stays disabled until
            // UpdatePreCondition has seen a team, a device, an athlete and the selections its mode
            // requires.
            isPreConditionOK = false;

            startButton = TestButtonViewModel.StartButton;
            startButton.Command = new DelegateCommand(StartTest);
            pauseButton = TestButtonViewModel.PauseButton;
            pauseButton.Command = new DelegateCommand(PauseTest);

            // The combined button carries two commands. Command1 starts the test and is allowed
            // only by CanStartTest, which is re-checked whenever IsPreConditionOK or IsTestRunning
            // changes. Command2 pauses the test and has no can-execute check. IsMainShown starts
            // true, and the context handler later flips it while a run is active.
            StartPauseButton = TestButtonExtendedViewModel.StartPauseButton;
            StartPauseButton.IsMainShown = true;
            StartPauseButton.Command1 = new DelegateCommand(
                StartTest,
                CanStartTest).ObservesProperty(() => IsPreConditionOK).ObservesProperty(() => IsTestRunning);
            StartPauseButton.Command2 = new DelegateCommand(
                PauseTest).ObservesProperty(() => IsTestRunning);

            ZeroButton = TestButtonViewModel.ZeroButton;
            // Zeroing is re-checked on both the precondition and the running state, because
            // CanZeroTest forbids zeroing during a run.
            ZeroButton.Command = new DelegateCommand(ZeroTest, CanZeroTest)
                .ObservesProperty(() => IsPreConditionOK)
                .ObservesProperty(() => IsTestRunning);

            FinishButton = TestButtonViewModel.FinishButton;
            FinishButton.Command = new DelegateCommand(FinishTest, CanFinishTest)
                .ObservesProperty(() => IsPreConditionOK);

            DiscardButton = TestButtonViewModel.DiscardButton;
            // Discard and Upload observe no property here. They are re-evaluated through the
            // IsTestFinished observation added by the dependency constructor and through
            // NotifyAllButtons. Upload is also re-evaluated by an explicit raise after finishing.
            DiscardButton.Command = new DelegateCommand(DiscardTest, CanDiscardTest);

            UploadButton = TestButtonViewModel.UploadButton;
            UploadButton.Command = new DelegateCommand(UploadTest, CanUploadTest);

            IsDeviceSet = new ReactivePropertySlim<bool>(false);

            // Receives every popup whose button id matches no test button, such as the upload
            // completed, deleted or failed messages.
            UploadCountPopupViewModel = new PopupViewModel() { OwnerName = "TestButtonsControlViewModel" };
            RestartUploadsCommand = new DelegateCommand(RestartUploads, CanRestartUploads);
            DeleteUploadsCommand = new DelegateCommand(DeleteUploads, CanDeleteUploads);

            ExportToCsvCommand = new DelegateCommand(ExportToCsv);
            ExportToJsonCommand = new DelegateCommand(ExportToJson);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestButtonsControlViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="groinBarTrainingContext">Data from MenuViewModel.</param>
        /// <param name="trainingDataUploaderService">Upload service for training data. </param>
        public TestButtonsControlViewModel(
            IEventAggregator eventAggregator,
            IUSBDeviceService usbDeviceService,
            GroinBarTrainingContext groinBarTrainingContext,
            AthleteContext userAthleteContext,
            IDataUploaderService dataUploaderService,
            ITrainingDataUploaderService trainingDataUploaderService,
            IDataExporterService dataExporterService)
            : this()
        {
            this.eventAggregator = eventAggregator;
            this.usbDeviceService = usbDeviceService;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.userAthleteContext = userAthleteContext;
            // The as casts give null for any other implementation, and UploadCount below reads
            // properties of both services, so callers must pass these concrete uploader types.
            this.dataUploaderService = dataUploaderService as GroinBarDataUploaderService;
            this.trainingDataUploaderService = trainingDataUploaderService as TrainingDataUploaderService;
            this.dataExporterService = dataExporterService;

            // Other components publish this event to ask for a fresh precondition check and a
            // re-evaluation of every button command.
            this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Subscribe(UpdatePreCondition);

            // IsDeviceSet keeps its initial false until the first selection change is reported;
            // the current selection is not read here.
            this.usbDeviceService.DeviceSelectionChanged += UpdateIsDeviceSet;

            // ObserveProperty pushes the current value on subscription, so each flag starts with
            // the context's present state and then follows every change.
            IsAthleteSet = this.userAthleteContext
                    .ObserveProperty(v => v.SelectedAthlete)
                    .Select(a => a is not null)
                    .ToReadOnlyReactivePropertySlim();

            IsTestTypeSet = this.groinBarTrainingContext
                    .ObserveProperty(o => o.FlattenedTestType)
                    .Select(t => t is not null)
                    .ToReadOnlyReactivePropertySlim();

            isFootPositionSet = this.groinBarTrainingContext
                    .ObserveProperty(o => o.FootPosition)
                    .Select(p => p is not null)
                    .ToReadOnlyReactivePropertySlim();

            isBarPositionSet = this.groinBarTrainingContext
                    .ObserveProperty(o => o.BarPosition)
                    .Select(p => p is not null)
                    .ToReadOnlyReactivePropertySlim();

            isPaddlePositionSet = this.groinBarTrainingContext
                    .ObserveProperty(o => o.PaddlePosition)
                    .Select(p => p is not null)
                    .ToReadOnlyReactivePropertySlim();

            isRotationPositionSet = this.groinBarTrainingContext
                    .ObserveProperty(o => o.RotationPosition)
                    .Select(p => p is not null)
                    .ToReadOnlyReactivePropertySlim();

            // True only while all four position flags are true. For example, foot, bar and paddle
            // set with rotation null gives false. CombineLatest emits once every source has a
            // value, which these flags already hold.
            IsPlayerPositionSet = isFootPositionSet
                .CombineLatest(isBarPositionSet, (a, b) => a && b)
                .CombineLatest(isPaddlePositionSet, (a, b) => a && b)
                .CombineLatest(isRotationPositionSet, (a, b) => a && b)
                .ToReadOnlyReactivePropertySlim();

            IsTrainingMode = this.groinBarTrainingContext
                .ObserveProperty(c => c.IsTrainingMode).ToReadOnlyReactivePropertySlim();

            // The casts below require the commands built by the parameterless constructor to be
            // DelegateCommand. Observing the nested Value path re-evaluates all six commands
            // whenever the context's finished flag flips.
            IsTestFinished = this.groinBarTrainingContext
                .ObserveProperty(c => c.IsTestFinished).ToReadOnlyReactivePropertySlim();
            ((DelegateCommand)StartPauseButton.Command1).ObservesProperty(() => IsTestFinished.Value);
            ((DelegateCommand)StartPauseButton.Command2).ObservesProperty(() => IsTestFinished.Value);
            ((DelegateCommand)ZeroButton.Command).ObservesProperty(() => IsTestFinished.Value);
            ((DelegateCommand)FinishButton.Command).ObservesProperty(() => IsTestFinished.Value);
            ((DelegateCommand)DiscardButton.Command).ObservesProperty(() => IsTestFinished.Value);
            ((DelegateCommand)UploadButton.Command).ObservesProperty(() => IsTestFinished.Value);

            // FinishTest subscribed here runs directly and does not consult CanFinishTest.
            this.eventAggregator.GetEvent<FinishTestEvent>().Subscribe(FinishTest);

            this.eventAggregator.GetEvent<TogglePauseOrStartTestEvent>().Subscribe(TogglePauseOrStartTest);

            this.eventAggregator.GetEvent<TestButtonsPopupEvent>().Subscribe(ShowPopup);

            // A color switch asks each button model to refresh its image.
            this.eventAggregator.GetEvent<ColorSwitchedEvent>().Subscribe(NotifyIcons);

            // Only IsTestRunning changes are acted on; see the handler.
            this.groinBarTrainingContext.PropertyChanged += GroinBarTrainingContext_PropertyChanged;

            IObservable<int> a = this.dataUploaderService.ObserveProperty(u => u.UploadCount);
            IObservable<int> b = this.trainingDataUploaderService.ObserveProperty(u => u.UploadCount);
            // Sums the pending counts of both uploaders. For example, 2 test uploads and 3
            // training uploads give 5, and when one test upload completes the value becomes 4. A
            // change to the sum drives the completion popups, and the restart and delete commands
            // re-check on it.
            UploadCount = a.CombineLatest(b, (a, b) => a + b).ToReadOnlyReactivePropertySlim();
            UploadCount.PropertyChanged += UploadCount_PropertyChanged;
            ((DelegateCommand)RestartUploadsCommand).ObservesProperty(() => UploadCount.Value);
            ((DelegateCommand)DeleteUploadsCommand).ObservesProperty(() => UploadCount.Value);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="TestButtonsControlViewModel"/> class.
        /// </summary>
        ~TestButtonsControlViewModel()
        {
            // An instance built only through the parameterless constructor has no subscriptions to
            // remove.
            if (eventAggregator == null)
            {
                return;
            }

            // Detaches the event aggregator, device and context handlers attached by the
            // dependency constructor.
            eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Unsubscribe(UpdatePreCondition);
            eventAggregator.GetEvent<FinishTestEvent>().Unsubscribe(FinishTest);
            eventAggregator.GetEvent<TogglePauseOrStartTestEvent>().Unsubscribe(TogglePauseOrStartTest);
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Unsubscribe(ShowPopup);
            eventAggregator.GetEvent<ColorSwitchedEvent>().Unsubscribe(NotifyIcons);

            usbDeviceService.DeviceSelectionChanged -= UpdateIsDeviceSet;

            groinBarTrainingContext.PropertyChanged -= GroinBarTrainingContext_PropertyChanged;
        }
        #endregion

        #region Properties
        public ObservableCollection<TestButtonViewModel> TestButtons
        {
            get => testButtons; set => SetProperty(ref testButtons, value);
        }

        /// <summary>
        /// Gets a value indicating whether the precondition is ok.
        /// </summary>
        public bool IsPreConditionOK
        {
            get => isPreConditionOK;
            private set => SetProperty(ref isPreConditionOK, value);
        }

        /// <summary>
        /// Gets a value indicating whether a test has been started.
        /// </summary>
        public bool HasStarted
        {
            // Set true by StartTest and reset to false by DiscardTest, including the discard that
            // follows every upload.
            get => hasStarted;
            private set => SetProperty(ref hasStarted, value);
        }

        /// <summary>
        /// Gets a value indicating whether the current test is finished.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsTestFinished { get; }

        /// <summary>
        /// Gets a value indicating whether a test is running.
        /// </summary>
        public bool IsTestRunning
        {
            // Mirrors the context's IsTestRunning through GroinBarTrainingContext_PropertyChanged.
            // Any change re-evaluates the start and zero commands, which observe this property.
            get => isTestRunning;
            set => SetProperty(ref isTestRunning, value);
        }

        /// <summary>
        /// Gets the StartPause button model.
        /// </summary>
        public TestButtonExtendedViewModel StartPauseButton
        {
            get => startPauseButton;
            set => SetProperty(ref startPauseButton, value);
        }

        /// <summary>
        /// Gets the Zero button model.
        /// </summary>
        public TestButtonViewModel ZeroButton
        {
            get => zeroButton;
            set => SetProperty(ref zeroButton, value);
        }

        /// <summary>
        /// Gets the Finish button model.
        /// </summary>
        public TestButtonViewModel FinishButton
        {
            get => finishButton;
            set => SetProperty(ref finishButton, value);
        }

        /// <summary>
        /// Gets the Discard button model.
        /// </summary>
        public TestButtonViewModel DiscardButton
        {
            get => discardButton;
            set => SetProperty(ref discardButton, value);
        }

        /// <summary>
        /// Gets the upload button model.
        /// </summary>
        public TestButtonViewModel UploadButton
        {
            get => uploadButton;
            set => SetProperty(ref uploadButton, value);
        }

        /// <summary>
        /// Gets the current amount of Uploads pending an Upload to PRIRAREL API.
        /// </summary>
        public ReadOnlyReactivePropertySlim<int> UploadCount { get; }

        /// <summary>
        /// Gets a value indicating whether a device is set.
        /// </summary>
        public ReactivePropertySlim<bool> IsDeviceSet { get; }

        /// <summary>
        /// Gets a value indicating whether an athlete is set.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsAthleteSet { get; }

        /// <summary>
        /// Gets a value indicating whether a test type is set.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsTestTypeSet { get; }

        /// <summary>
        /// Gets a value indicating whether a player position is set.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsPlayerPositionSet { get; }

        /// <summary>
        /// Gets a value indicating whether the current test is in training mode.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsTrainingMode { get; }

        /// <summary>
        /// Gets PopupViewModel for showing the amount of Uploads.
        /// </summary>
        public PopupViewModel UploadCountPopupViewModel { get; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for restarting Uploads.
        /// </summary>
        public ICommand RestartUploadsCommand { get; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for deleting pending Uploads.
        /// </summary>
        public ICommand DeleteUploadsCommand { get; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for exporting data to CSV.
        /// </summary>
        public ICommand ExportToCsvCommand { get; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for exporting data to JSON.
        /// </summary>
        public ICommand ExportToJsonCommand { get; }

        #endregion

        #region Methods

        #region Start-Pause button

        /// <summary>
        /// Handler for TogglePauseOrStartTestEvent. It runs whatever command the combined button
        /// exposes through Command, so the choice between start and pause rests with that button
        /// model.
        /// </summary>
        private void TogglePauseOrStartTest()
        {
            StartPauseButton.Command.Execute();
        }

        /// <summary>
        /// Checks if test can be start.
        /// </summary>
        /// <returns>A bool value indicating if the command can execute.</returns>
        private bool CanStartTest()
        {
            // Running state is not part of this check, so starting is gated only on the
            // precondition and an unfinished test.
            return IsPreConditionOK && !IsTestFinished.Value;
        }

        /// <summary>
        /// Starts the test process.
        /// </summary>
        private void StartTest()
        {
            // count is shared by StartTest, ZeroTest, FinishTest and UploadTest. While any of them
            // is in progress, for example when a handler of the published event calls back into
            // this view model, the others return at once.
            if (count > 0) return;

            try
            {
                count++;

                // Clearing IsDataFromApi is what lets CanFinishTest succeed once recorded data
                // arrives, since that check requires the flag to be false.
                if (groinBarTrainingContext.IsDataFromApi) groinBarTrainingContext.IsDataFromApi = false;
                if (groinBarTrainingContext.IsTestFinished) groinBarTrainingContext.IsTestFinished = false;
                ((ObservableCollection<RawForceDataExtended>)groinBarTrainingContext.RawResultsForFourInputs).CollectionChanged += RawResults_CollectionChanged;

                // The collection handler attached above calls UpdatePreCondition on each raw
                // result change, so Finish and Discard can become enabled once the first sample
                // lands. Raising StartPauseButton lets bindings on the button model refresh.
                eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Start);

                RaisePropertyChanged(nameof(StartPauseButton));
                HasStarted = true;

            }
            finally
            {
                // The finally keeps the guard balanced even if publishing throws.
                count--;
            }
        }

        /// <summary>
        /// Pauses the test process.
        /// </summary>
        private void PauseTest()
        {
            // The finished flag is cleared before Pause is published. FinishTest calls this method
            // first, so a finish always publishes Pause and then Finish.
            if (groinBarTrainingContext.IsTestFinished) groinBarTrainingContext.IsTestFinished = false;
            eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Pause);
            RaisePropertyChanged(nameof(StartPauseButton));
        }
        #endregion

        #region Zero button
        /// <summary>
        /// Checks if zeroing can be done and the test has not started.
        /// </summary>
        /// <returns>A bool value indicating if the command can execute.</returns>
        private bool CanZeroTest()
        {
            // Zeroing is allowed only between runs: no run active, the precondition met and the
            // test not finished.
            return !IsTestRunning && isPreConditionOK && !IsTestFinished.Value;
        }

        /// <summary>
        /// Zeroes the current measurement.
        /// </summary>
        private void ZeroTest()
        {
            if (count > 0) return;

            try
            {
                count++;
                eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Zero);
            }
            finally
            {
                count--;
            }
        }

        #endregion

        #region Finish button
        /// <summary>
        /// Checks if test can be finished.
        /// </summary>
        /// <returns>A bool value indicating if the command can execute.</returns>
        private bool CanFinishTest()
        {
            // First path, for a recorded test: the precondition is met, the test is not finished,
            // the data was not loaded from the API, and at least one of the five result
            // collections is non-empty. For example, raw results holding 10 samples with
            // IsDataFromApi false gives true.
            if (isPreConditionOK && !IsTestFinished.Value)
            {
                if (groinBarTrainingContext?.IsDataFromApi == false &&
                    (groinBarTrainingContext?.RawResultsForFourInputs?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAbductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAbductionResults?.Any() == true))
                {
                    return true;
                }
            }

            // Second path, for training: true while in training mode and the training state is
            // neither Finished nor None, whatever the collections hold.
            bool result = groinBarTrainingContext.IsTrainingMode && groinBarTrainingContext.CurrentTrainingState != TrainingState.Finished && groinBarTrainingContext.CurrentTrainingState != TrainingState.None;
            if (result)
            {
                ((ObservableCollection<RawForceDataExtended>)groinBarTrainingContext.RawResultsForFourInputs).CollectionChanged -= RawResults_CollectionChanged;
            }

            return result;
        }

        /// <summary>
        /// Finishes the current test.
        /// </summary>
        private void FinishTest()
        {
            // Same re-entry guard as StartTest. This method is reached both from the button and
            // from FinishTestEvent.
            if (count > 0) return;

            try
            {
                count++;

                if (groinBarTrainingContext.IsDataFromApi) groinBarTrainingContext.IsDataFromApi = false;

                // Pause is published before Finish. Upload's can-execute is then raised again, so
                // it reflects any state the Finish handlers changed.
                PauseTest();
                eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Finish);

                ((DelegateCommand)UploadButton.Command).RaiseCanExecuteChanged();
            }
            finally
            {
                count--;
            }
        }

        /// <summary>
        /// Checks if discarding can be done and there is test data gathered for a test.
        /// </summary>
        /// <returns>A bool value indicating if the command can execute.</returns>
        private bool CanDiscardTest()
        {
            // Discard needs an unfinished test that the context does not mark as HasTestRun, plus
            // data in at least one of the five result collections. With all collections empty
            // there is nothing to discard.
            if (!groinBarTrainingContext.IsTestFinished && !groinBarTrainingContext.HasTestRun)
            {
                if (groinBarTrainingContext?.RawResultsForFourInputs?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAbductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAbductionResults?.Any() == true)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Discard button

        /// <summary>
        /// Discards the current test.
        /// </summary>
        private void DiscardTest()
        {
            // After the Discard event, UpdatePreCondition recomputes the gate and re-raises every
            // button command. HasStarted and the finished flag are then reset for the next run,
            // and clearing IsTestFinished also re-evaluates all six commands through their
            // observation.
            eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Discard);

            UpdatePreCondition();

            HasStarted = false;

            groinBarTrainingContext.IsTestFinished = false;
        }
        #endregion

        #region Upload button

        /// <summary>
        /// Checks if upload can be done and the test is finished.
        /// </summary>
        /// <returns>A bool value indicating if the command can execute.</returns>
        private bool CanUploadTest()
        {
            // Upload needs a finished test whose data was recorded here rather than loaded from
            // the API, and at least one non-empty result collection.
            if (groinBarTrainingContext.IsTestFinished && !groinBarTrainingContext.IsDataFromApi)
            {
                if (groinBarTrainingContext?.RawResultsForFourInputs?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAdductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepLeftAbductionResults?.Any() == true ||
                    groinBarTrainingContext?.RepRightAbductionResults?.Any() == true)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Starts the test uploading process.
        /// </summary>
        private async void UploadTest()
        {
            // count stays raised across the awaits below, so further clicks during an upload
            // return early until the finally runs.
            if (count > 0) return;

            try
            {
                count++;

                // The Uploading popup appears on the upload button itself. The failure popup below
                // uses TestButtonId.None, which ShowPopup routes to the upload-count popup.
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Upload, Resources.Uploading, false, null));

                bool result;
                // Training mode uploads training data; otherwise the test data is uploaded.
                if (groinBarTrainingContext.IsTrainingMode)
                {
                    result = await groinBarTrainingContext.UploadTrainingData();
                }
                else
                {
                    result = await groinBarTrainingContext.UploadData();
                }

                if (!result)
                {
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadFailed, false, null));
                }
                // The test is discarded whether or not the upload succeeded.
                DiscardTest();
            }
            finally
            {
                count--;
            }
        }

        #endregion

        #region Upload count

        private bool CanRestartUploads()
        {
            // Restart is enabled when either uploader has pending work. For example, counts of 0
            // and 2 enable it; 0 and 0 disable it.
            return dataUploaderService.UploadCount > 0 || trainingDataUploaderService.UploadCount > 0;
        }

        private void RestartUploads()
        {
            dataUploaderService.RestartUploads();
            trainingDataUploaderService.RestartUploads();
        }

        private bool CanDeleteUploads()
        {
            return dataUploaderService.UploadCount > 0 || trainingDataUploaderService.UploadCount > 0;
        }

        /// <summary>
        /// Both uploaders cancel their active uploads first. Their pending uploads for the selected
        /// team are then deleted, one service after the other.
        /// </summary>
        private async void DeleteUploads()
        {
            dataUploaderService.CancelAllUploads();
            trainingDataUploaderService.CancelAllUploads();

            await dataUploaderService.DeletePendingUploads(userAthleteContext.SelectedTeamId);
            await trainingDataUploaderService.DeletePendingUploads(userAthleteContext.SelectedTeamId);
        }

        #endregion

        #region Data export

        /// <summary>
        /// Only the format is chosen here; what is exported and where it goes is left to the
        /// exporter service.
        /// </summary>
        private void ExportToCsv()
        {
            dataExporterService.ExportAs(DataFileType.Csv);
        }

        private void ExportToJson()
        {
            dataExporterService.ExportAs(DataFileType.Json);
        }

        #endregion

        /// <summary>
        /// Training mode needs a team, a selected USB device, an athlete and a training program.
        /// Test mode needs the team, device and athlete plus the test type and all four positions.
        /// For example, a test with the rotation position unset gives false. Every call ends in
        /// NotifyAllButtons, so each button re-checks.
        /// </summary>
        private void UpdatePreCondition()
        {
            if (groinBarTrainingContext.IsTrainingMode)
            {
                IsPreConditionOK = userAthleteContext?.SelectedTeam is not null &&
                    usbDeviceService?.SelectedDevice is not null &&
                    userAthleteContext?.SelectedAthlete is not null &&
                    groinBarTrainingContext.SelectedTrainingProgram is not null;
            }
            else
            {
                IsPreConditionOK = userAthleteContext?.SelectedTeam is not null &&
                    usbDeviceService?.SelectedDevice is not null &&
                    userAthleteContext?.SelectedAthlete is not null &&
                    groinBarTrainingContext?.FlattenedTestType is not null &&
                    groinBarTrainingContext?.FootPosition is not null &&
                    groinBarTrainingContext?.BarPosition is not null &&
                    groinBarTrainingContext?.PaddlePosition is not null &&
                    groinBarTrainingContext?.RotationPosition is not null;
            }

            NotifyAllButtons();
        }

        /// <summary>
        /// Raises can-execute on the combined button's Command and on the four other button
        /// commands, all cast to DelegateCommand.
        /// </summary>
        private void NotifyAllButtons()
        {
            ((DelegateCommand)StartPauseButton.Command).RaiseCanExecuteChanged();
            ((DelegateCommand)ZeroButton.Command).RaiseCanExecuteChanged();
            ((DelegateCommand)FinishButton.Command).RaiseCanExecuteChanged();
            ((DelegateCommand)DiscardButton.Command).RaiseCanExecuteChanged();
            ((DelegateCommand)UploadButton.Command).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handler for the device service's selection change; records whether a device is now
        /// selected.
        /// </summary>
        private void UpdateIsDeviceSet(object sender, EventArgs e)
        {
            IsDeviceSet.Value = usbDeviceService.SelectedDevice is not null;
        }

        /// <summary>
        /// Routes a popup request to the button named by its id. Start, Pause and StartPause share
        /// the combined button, while None or any other id falls through to the upload-count popup.
        /// Every popup gets a five second wait.
        /// </summary>
        private void ShowPopup((TestButtonId Button, string ImageTooltip, bool IsCentered, object[] args) e)
        {
            Log.Information($"{nameof(ShowPopup)}: " +
                $"On button {e.Button}: \"{e.ImageTooltip}\" ");

            var WAIT_SECONDS = TimeSpan.FromSeconds(5);

            switch (e.Button)
            {
                case TestButtonId.Start:
                case TestButtonId.Pause:
                case TestButtonId.StartPause:
                    StartPauseButton.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;

                case TestButtonId.Zero:
                    ZeroButton.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;

                case TestButtonId.Finish:
                    FinishButton.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;

                case TestButtonId.Discard:
                    DiscardButton.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;

                case TestButtonId.Upload:
                    UploadButton.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;

                default:
                    UploadCountPopupViewModel.ShowPopup(e.ImageTooltip, e.IsCentered, WAIT_SECONDS, e.args);
                    break;
            }
        }

        /// <summary>
        /// Event handler for GroinBarTrainingContext's property changed event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Property changed event arguments.</param>
        private void GroinBarTrainingContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsTestRunning is mirrored. While a run is active the combined button hides its
            // main side, and it shows that side again once the run stops.
            if (e.PropertyName == nameof(groinBarTrainingContext.IsTestRunning))
            {
                IsTestRunning = groinBarTrainingContext.IsTestRunning;
                StartPauseButton.IsMainShown = !groinBarTrainingContext.IsTestRunning;
            }
        }

        /// <summary>
        /// Any change to the raw results, including clearing them, re-runs the precondition check
        /// and refreshes every button.
        /// </summary>
        private void RawResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePreCondition();
        }

        private async void UploadCount_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only when the summed pending count reaches 0. A Deleting status on either
            // uploader marks the drop as a deletion: the deleted popup is shown, and each Deleting
            // status is reset to None so that a later drop to 0 reads as completion. Otherwise the
            // completed popup is shown. In both cases the athlete's test information is reloaded.
            if (UploadCount.Value == 0)
            {
                if (dataUploaderService.CurrentStatus == UploadStatus.Deleting ||
                    trainingDataUploaderService.CurrentStatus == UploadStatus.Deleting)
                {
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadDeleted, false, null));
                    if (dataUploaderService.CurrentStatus == UploadStatus.Deleting) dataUploaderService.CurrentStatus = UploadStatus.None;
                    if (trainingDataUploaderService.CurrentStatus == UploadStatus.Deleting) trainingDataUploaderService.CurrentStatus = UploadStatus.None;
                }
                else
                {
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadCompleted, false, null));
                }
                await groinBarTrainingContext.LoadAthleteTestInformationAsync();
            }
        }

        /// <summary>
        /// Refreshes the images of all five button models after a color switch.
        /// </summary>
        private void NotifyIcons()
        {
            StartPauseButton.NotifyImage();
            ZeroButton.NotifyImage();
            FinishButton.NotifyImage();
            UploadButton.NotifyImage();
            DiscardButton.NotifyImage();
        }
        #endregion

        #region Fields

        #region Internal dependencies
        /// <summary>
        /// Set only by the dependency constructor, so these are null when the parameterless
        /// constructor is used alone.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private readonly IUSBDeviceService usbDeviceService;
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly AthleteContext userAthleteContext;
        private readonly GroinBarDataUploaderService dataUploaderService;
        private readonly TrainingDataUploaderService trainingDataUploaderService;
        private readonly IDataExporterService dataExporterService;
        #endregion

        #region Model classes
        private readonly TestButtonViewModel startButton;

        private readonly TestButtonViewModel pauseButton;
        #endregion

        #region Observable bool properties
        // Observables for whether each position is set.
        private readonly ReadOnlyReactivePropertySlim<bool> isFootPositionSet;
        private readonly ReadOnlyReactivePropertySlim<bool> isBarPositionSet;
        private readonly ReadOnlyReactivePropertySlim<bool> isPaddlePositionSet;
        private readonly ReadOnlyReactivePropertySlim<bool> isRotationPositionSet;
        #endregion

        #region Normal fields

        #region Actual properties
        ObservableCollection<TestButtonViewModel> testButtons;

        // Whether a test is running.
        private bool isTestRunning;

        // whether all precondition of the test to start is okay.
        private bool isPreConditionOK;

        private TestButtonExtendedViewModel startPauseButton;

        private TestButtonViewModel zeroButton;

        private TestButtonViewModel finishButton;

        private TestButtonViewModel discardButton;

        private TestButtonViewModel uploadButton;

        // Whether test has been started once.
        private bool hasStarted;

        /// <summary>
        /// Keeps count of nested use of <see cref="StartTest"/>, <see cref="FinishTest"/>, <see cref="ZeroTest"/>, and <see cref="UploadTest"/>.
        /// </summary>
        private int count;
        #endregion
        #endregion

        #endregion
    }
}
