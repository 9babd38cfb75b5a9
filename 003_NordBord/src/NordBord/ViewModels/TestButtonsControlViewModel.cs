/*
 * Drives the test control bar: the start/pause, zero, finish, discard and upload buttons, an
 * upload-count popup, the restart and delete commands for pending uploads, and CSV/JSON export.
 * Most button actions do not do the work themselves. They publish a TestButtonEvent with a
 * TestButtonId through the Prism event aggregator and leave the handling to other subscribers.
 * Whether each button is enabled comes from CanExecute predicates. These read the shared flags
 * IsPreConditionOK, IsTestRunning and IsTestFinished and the result collections of the training
 * context. UpdatePreCondition recomputes the gate and re-queries every button. A shared counter
 * stops the start, zero, finish and upload actions from starting while another of them is still in
 * progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.NordBord.Properties;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    /// <summary>
    /// The parameterless constructor only builds the buttons and commands. The injected constructor
    /// chains to it and then wires services and subscriptions, so a useful instance needs the
    /// second one.
    /// </summary>
    internal class TestButtonsControlViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;

        private readonly IUSBDeviceService usbDeviceService;
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly AthleteContext userAthleteContext;
        /// <summary>
        /// Kept as concrete types, cast with `as` from the injected interfaces, because this class
        /// reads UploadCount and CurrentStatus and calls the restart, cancel and delete methods on
        /// them.
        /// </summary>
        private readonly NordBordDataUploaderService dataUploaderService;
        private readonly NordBordTrainingDataUploaderService trainingDataUploaderService;
        private readonly IDataExporterService dataExporterService;

        /// <summary>
        ///     The start button is only used for the Play/Pause button vm. It doesn't get shown in the view, only its events are
        ///     used in this viewmodel logic.
        /// </summary>
        private readonly TestButtonViewModel startButton;
        /// <summary>
        ///     The pause button is only used for the Play/Pause button vm. It doesn't get shown in the view, only its events are
        ///     used in this viewmodel logic.
        /// </summary>
        private readonly TestButtonViewModel pauseButton;
        private ObservableCollection<TestButtonViewModel> testButtons;
        /// <summary>
        /// Set only by UpdatePreCondition. It stays false from construction until that first runs,
        /// so start, zero and finish start out disabled.
        /// </summary>
        private bool isPreConditionOK;
        /// <summary>
        /// True after StartTest completes, and reset to false by DiscardTest.
        /// </summary>
        private bool hasStarted;
        /// <summary>
        /// Mirrors the training context's IsTestRunning through
        /// NordBordTrainingContext_PropertyChanged. It is never set directly from a button action.
        /// </summary>
        private bool isTestRunning;
        private TestButtonExtendedViewModel startPauseButton;
        private TestButtonViewModel zeroButton;
        private TestButtonViewModel finishButton;
        private TestButtonViewModel discardButton;
        private TestButtonViewModel uploadButton;
        /// <summary>
        /// Guard against re-entry. StartTest, ZeroTest, FinishTest and UploadTest return at once
        /// while it is above zero. Each raises it on entry and lowers it in a finally block.
        /// Because UploadTest holds it at 1 across its awaits, presses of those buttons are ignored
        /// until the upload returns.
        /// </summary>
        private int count;

        /// <summary>
        /// Takes the button view models from the static presets on TestButtonViewModel and attaches
        /// commands. ObservesProperty makes Prism re-query CanExecute whenever the named property
        /// raises PropertyChanged.
        /// </summary>
        public TestButtonsControlViewModel()
        {
            isPreConditionOK = false;

            startButton = TestButtonViewModel.StartButton;
            startButton.Command = new DelegateCommand(StartTest);

            pauseButton = TestButtonViewModel.PauseButton;
            pauseButton.Command = new DelegateCommand(PauseTest);

            StartPauseButton = TestButtonExtendedViewModel.StartPauseButton;
            StartPauseButton.IsMainShown = true;
            // Command1 starts and Command2 pauses. With IsMainShown set to true the start half is
            // the one presented first.
            StartPauseButton.Command1 = new DelegateCommand(StartTest, CanStartTest)
                .ObservesProperty(() => IsPreConditionOK)
                .ObservesProperty(() => IsTestRunning);
            StartPauseButton.Command2 = new DelegateCommand(PauseTest)
                .ObservesProperty(() => IsTestRunning);

            ZeroButton = TestButtonViewModel.ZeroButton;
            ZeroButton.Command = new DelegateCommand(ZeroTest, CanZeroTest)
                .ObservesProperty(() => IsPreConditionOK)
                .ObservesProperty(() => IsTestRunning);

            FinishButton = TestButtonViewModel.FinishButton;
            FinishButton.Command = new DelegateCommand(FinishTest, CanFinishTest)
                .ObservesProperty(() => IsPreConditionOK);

            DiscardButton = TestButtonViewModel.DiscardButton;
            // Discard and upload observe no property here. They are re-queried through
            // NotifyAllButtons, FinishTest and the IsTestFinished observation added in the
            // injected constructor.
            DiscardButton.Command = new DelegateCommand(DiscardTest, CanDiscardTest);

            UploadButton = TestButtonViewModel.UploadButton;
            UploadButton.Command = new DelegateCommand(UploadTest, CanUploadTest);

            IsDeviceSet = new ReactivePropertySlim<bool>();

            UploadCountPopupViewModel = new PopupViewModel() { OwnerName = "TestButtonsControlViewModel" };

            // Both commands are re-queried when UploadCount.Value changes. That observation is
            // attached in the injected constructor, after UploadCount exists.
            RestartUploadsCommand = new DelegateCommand(RestartUploads, CanRestartUploads);
            DeleteUploadsCommand = new DelegateCommand(DeleteUploads, CanDeleteUploads);

            ExportToCsvCommand = new DelegateCommand(ExportToCsv);
            ExportToJsonCommand = new DelegateCommand(ExportToJson);
        }

        /// <summary>
        /// Calls this() first so that the button commands already exist before the IsTestFinished
        /// observations are added to them below.
        /// </summary>
        public TestButtonsControlViewModel(IEventAggregator eventAggregator,
            IUSBDeviceService usbDeviceService,
            NordBordTrainingContext nordBordTrainingContext,
            AthleteContext userAthleteContext,
            IDataUploaderService dataUploaderService,
            ITrainingDataUploaderService trainingDataUploaderService,
            IDataExporterService dataExporterService) : this()
        {
            this.usbDeviceService = usbDeviceService;

            this.eventAggregator = eventAggregator;
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.userAthleteContext = userAthleteContext;
            this.dataUploaderService = dataUploaderService as NordBordDataUploaderService;
            this.trainingDataUploaderService = trainingDataUploaderService as NordBordTrainingDataUploaderService;
            this.dataExporterService = dataExporterService;

            // TestButtonsCanExecuteChangedEvent is how other code asks this view model to re-check
            // the precondition and refresh every button.
            this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Subscribe(UpdatePreCondition);
            this.usbDeviceService.DeviceSelectionChanged += UpdateIsDeviceSet;

            // Each flag turns a context property into true when it is non-null. For example,
            // selecting an athlete makes IsAthleteSet true, and clearing the selection makes it
            // false.
            IsAthleteSet = this.userAthleteContext.ObserveProperty(v => v.SelectedAthlete).Select(a => a != null).ToReadOnlyReactivePropertySlim();
            IsTestTypeSet = this.nordBordTrainingContext.ObserveProperty(o => o.TestType).Select(t => t != null).ToReadOnlyReactivePropertySlim();
            IsPlayerPositionSet = this.nordBordTrainingContext.ObserveProperty(o => o.KneePosition).Select(p => p != null).ToReadOnlyReactivePropertySlim();
            IsTrainingMode = this.nordBordTrainingContext.ObserveProperty(c => c.IsTrainingMode).ToReadOnlyReactivePropertySlim();
            IsTestFinished = this.nordBordTrainingContext.ObserveProperty(c => c.IsTestFinished).ToReadOnlyReactivePropertySlim();
            // IsTestFinished is created only in this constructor, so its observation is added to
            // each command here rather than in the parameterless constructor.
            StartPauseButton.Command1.ObservesProperty(() => IsTestFinished.Value);
            StartPauseButton.Command2.ObservesProperty(() => IsTestFinished.Value);
            ZeroButton.Command.ObservesProperty(() => IsTestFinished.Value);
            FinishButton.Command.ObservesProperty(() => IsTestFinished.Value);
            DiscardButton.Command.ObservesProperty(() => IsTestFinished.Value);
            UploadButton.Command.ObservesProperty(() => IsTestFinished.Value);

            this.eventAggregator.GetEvent<FinishTestEvent>().Subscribe(FinishTest);

            this.eventAggregator.GetEvent<TogglePauseOrStartTestEvent>().Subscribe(TogglePauseOrStartTest);
            this.eventAggregator.GetEvent<TestButtonsPopupEvent>().Subscribe(ShowPopup);
            this.eventAggregator.GetEvent<ColorSwitchedEvent>().Subscribe(NotifyIcons);

            this.nordBordTrainingContext.PropertyChanged += NordBordTrainingContext_PropertyChanged;

            // UploadCount is the sum of the pending counts of both uploaders. With 2 test uploads
            // and 1 training upload it reads 3. CombineLatest emits only once both sources have
            // produced a value, so it holds the initial 0 until then.
            var uploadCount = this.dataUploaderService.ObserveProperty(u => u.UploadCount);
            var trainingUploadCount = this.trainingDataUploaderService.ObserveProperty(u => u.UploadCount);
            UploadCount = Observable.CombineLatest(uploadCount, trainingUploadCount, (a, b) => a + b)
                .ToReadOnlyReactivePropertySlim(0);
            // The handler only acts when the combined count drops to 0.
            UploadCount.PropertyChanged += UploadCount_PropertyChanged;
            RestartUploadsCommand.ObservesProperty(() => UploadCount.Value);
            DeleteUploadsCommand.ObservesProperty(() => UploadCount.Value);
        }

        /// <summary>
        /// Detaches every subscription made in the injected constructor. An instance built only
        /// with the parameterless constructor has no aggregator and nothing to detach.
        /// </summary>
        ~TestButtonsControlViewModel()
        {
            if (eventAggregator == null)
            {
                return;
            }
            eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Unsubscribe(UpdatePreCondition);
            eventAggregator.GetEvent<FinishTestEvent>().Unsubscribe(FinishTest);
            eventAggregator.GetEvent<TogglePauseOrStartTestEvent>().Unsubscribe(TogglePauseOrStartTest);
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Unsubscribe(ShowPopup);
            eventAggregator.GetEvent<ColorSwitchedEvent>().Unsubscribe(NotifyIcons);

            usbDeviceService.DeviceSelectionChanged -= UpdateIsDeviceSet;

            nordBordTrainingContext.PropertyChanged -= NordBordTrainingContext_PropertyChanged;
        }

        public ObservableCollection<TestButtonViewModel> TestButtons
        {
            get => testButtons;
            set
            {
                SetProperty(ref testButtons, value);
            }
        }

        public bool IsPreConditionOK
        {
            get => isPreConditionOK;
            private set
            {
                SetProperty(ref isPreConditionOK, value);
            }
        }

        public bool HasStarted
        {
            get => hasStarted;
            private set
            {
                SetProperty(ref hasStarted, value);
            }
        }

        public ReadOnlyReactivePropertySlim<bool> IsTestFinished { get; }

        public bool IsTestRunning
        {
            get { return isTestRunning; }
            private set
            {
                SetProperty(ref isTestRunning, value);
            }
        }

        public TestButtonExtendedViewModel StartPauseButton
        {
            get => startPauseButton;
            set
            {
                SetProperty(ref startPauseButton, value);
            }
        }

        public TestButtonViewModel ZeroButton
        {
            get => zeroButton;
            set
            {
                SetProperty(ref zeroButton, value);
            }
        }

        public TestButtonViewModel FinishButton
        {
            get => finishButton;
            set
            {
                SetProperty(ref finishButton, value);
            }
        }

        public TestButtonViewModel DiscardButton
        {
            get => discardButton;
            set
            {
                SetProperty(ref discardButton, value);
            }
        }

        public TestButtonViewModel UploadButton
        {
            get => uploadButton;
            set
            {
                SetProperty(ref uploadButton, value);
            }
        }

        public ReadOnlyReactivePropertySlim<int> UploadCount { get; }

        public ReactivePropertySlim<bool> IsDeviceSet { get; }

        public ReadOnlyReactivePropertySlim<bool> IsAthleteSet { get; }

        public ReadOnlyReactivePropertySlim<bool> IsTestTypeSet { get; }

        public ReadOnlyReactivePropertySlim<bool> IsPlayerPositionSet { get; }

        public ReadOnlyReactivePropertySlim<bool> IsTrainingMode { get; }

        public PopupViewModel UploadCountPopupViewModel { get; }

        public DelegateCommand RestartUploadsCommand { get; }

        public DelegateCommand DeleteUploadsCommand { get; }

        public ICommand ExportToCsvCommand { get; }

        public ICommand ExportToJsonCommand { get; }

        /// <summary>
        /// Raised through TogglePauseOrStartTestEvent. It executes the combined button's Command,
        /// so the event acts like a press of the start/pause button.
        /// </summary>
        private void TogglePauseOrStartTest()
        {
            StartPauseButton.Command.Execute();
        }

        /// <summary>
        /// Does not look at IsTestRunning, even though the command observes it.
        /// </summary>
        private bool CanStartTest()
        {
            return IsPreConditionOK && !IsTestFinished.Value;
        }

        /// <summary>
        /// Clears IsDataFromApi and IsTestFinished so the context treats what follows as a new
        /// local recording. It then hooks raw-result changes so that every new sample re-runs
        /// UpdatePreCondition.
        /// </summary>
        private void StartTest()
        {
            if (count > 0)
            {
                return;
            }
            try
            {
                count++;
                if (nordBordTrainingContext.IsDataFromApi)
                {
                    nordBordTrainingContext.IsDataFromApi = false;
                }

                if (nordBordTrainingContext.IsTestFinished)
                {
                    nordBordTrainingContext.IsTestFinished = false;
                }

                nordBordTrainingContext.RawForceTraceResults.CollectionChanged += RawResults_CollectionChanged;

                // The start itself is carried out by whatever handles TestButtonEvent. This class
                // only flags it and refreshes its bindings.
                eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Start);


                RaisePropertyChanged("StartPauseButton");
                HasStarted = true;
            }
            finally
            {
                count--;
            }
        }

        /// <summary>
        /// Not guarded by count. It also resets a finished flag before publishing Pause.
        /// </summary>
        private void PauseTest()
        {
            if (nordBordTrainingContext.IsTestFinished)
            {
                nordBordTrainingContext.IsTestFinished = false;
            }
            eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Pause);

            RaisePropertyChanged("StartPauseButton");
        }

        /// <summary>
        /// Zeroing is allowed only while idle, with the precondition met and no finished test
        /// pending.
        /// </summary>
        private bool CanZeroTest()
        {
            return !IsTestRunning && isPreConditionOK && !IsTestFinished.Value;
        }

        private void ZeroTest()
        {
            if (count > 0)
            {
                return;
            }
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

        /// <summary>
        /// Enabled by either of two paths. The first needs the precondition met, no finished test,
        /// local data (not from the API) and at least one non-empty result collection. The second
        /// needs only training mode in a state other than RestRep or None, whatever the
        /// precondition is. So in training mode during RestRep with no results, it returns false.
        /// </summary>
        private bool CanFinishTest()
        {
            if (isPreConditionOK && !IsTestFinished.Value)
            {
                if (nordBordTrainingContext?.IsDataFromApi == false && (
                    nordBordTrainingContext?.RawForceTraceResults?.Any() == true
                    || nordBordTrainingContext?.RepLeftResults?.Any() == true
                    || nordBordTrainingContext?.RepRightResults?.Any() == true))
                {
                    return true;
                }
            }

            if (nordBordTrainingContext.IsTrainingMode && nordBordTrainingContext.CurrentTrainingState != TrainingState.RestRep
                && nordBordTrainingContext.CurrentTrainingState != TrainingState.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs both from the Finish button and from FinishTestEvent.
        /// </summary>
        private void FinishTest()
        {
            if (count > 0)
            {
                return;
            }
            try
            {
                count++;
                if (nordBordTrainingContext.IsDataFromApi)
                {
                    nordBordTrainingContext.IsDataFromApi = false;
                }
                eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Finish);

                // Upload depends on IsTestFinished and the results, so it is re-queried right
                // after Finish is published.
                UploadButton.Command.RaiseCanExecuteChanged();
            }
            finally
            {
                count--;
            }
        }

        /// <summary>
        /// Discard is offered only for unfinished, un-run local results. That means not finished,
        /// HasTestRun false, and at least one of the raw, left or right result collections
        /// non-empty.
        /// </summary>
        private bool CanDiscardTest()
        {
            if (!nordBordTrainingContext.IsTestFinished 
                && !nordBordTrainingContext.HasTestRun
                && (nordBordTrainingContext?.RawForceTraceResults?.Any() == true
                    || nordBordTrainingContext?.RepLeftResults?.Any() == true
                    || nordBordTrainingContext?.RepRightResults?.Any() == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// UpdatePreCondition runs before the flags are reset. The later IsTestFinished change
        /// still re-queries the buttons through their observation of IsTestFinished.Value.
        /// </summary>
        private void DiscardTest()
        {
            eventAggregator.GetEvent<TestButtonEvent>().Publish(TestButtonId.Discard);
            UpdatePreCondition();
            HasStarted = false;
            nordBordTrainingContext.IsTestFinished = false;
        }

        /// <summary>
        /// Upload needs a finished test recorded locally (not loaded from the API) that has at
        /// least one result.
        /// </summary>
        private bool CanUploadTest()
        {
            if (nordBordTrainingContext.IsTestFinished
                && !nordBordTrainingContext.IsDataFromApi
                && (nordBordTrainingContext?.RawForceTraceResults?.Any() == true
                    || nordBordTrainingContext?.RepLeftResults?.Any() == true
                    || nordBordTrainingContext?.RepRightResults?.Any() == true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is an async void command handler, and count stays at 1 until both the await and
        /// DiscardTest finish.
        /// </summary>
        private async void UploadTest()
        {
            if (count > 0)
            {
                return;
            }
            try
            {
                count++;
                // A TestButtonId of Upload sends the "uploading" text to the upload button's own
                // popup.
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Upload, Resources.Uploading, false, null));

                bool result;
                // Training mode uploads training data. Otherwise the test data is uploaded.
                if (nordBordTrainingContext.IsTrainingMode)
                {
                    result = await nordBordTrainingContext.UploadTrainingData();
                }
                else
                {
                    result = await nordBordTrainingContext.UploadData();
                }

                if (!result)
                {
                    // A TestButtonId of None routes the failure message to the general
                    // upload-count popup instead of a button.
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadFailed, false, null));
                }

                // Runs whether the upload succeeded or failed, so the local results are discarded
                // in both cases.
                DiscardTest();
            }
            finally
            {
                count--;
            }
        }

        /// <summary>
        /// Enabled while either uploader has any pending upload. It is re-queried whenever the
        /// combined count changes.
        /// </summary>
        private bool CanRestartUploads() => dataUploaderService.UploadCount > 0 || trainingDataUploaderService.UploadCount > 0;

        private void RestartUploads()
        {
            dataUploaderService.RestartUploads();
            trainingDataUploaderService.RestartUploads();
        }

        private bool CanDeleteUploads() => dataUploaderService.UploadCount > 0 || trainingDataUploaderService.UploadCount > 0;

        /// <summary>
        /// Both uploaders are cancelled before their pending uploads are deleted for the selected
        /// team. The two deletions run one after the other.
        /// </summary>
        private async void DeleteUploads()
        {
            dataUploaderService.CancelAllUploads();
            trainingDataUploaderService.CancelAllUploads();
            await dataUploaderService.DeletePendingUploads(userAthleteContext.SelectedTeamId);
            await trainingDataUploaderService.DeletePendingUploads(userAthleteContext.SelectedTeamId);
        }

        private void ExportToCsv()
        {
            dataExporterService.ExportAs(DataFileType.Csv);
        }

        private void ExportToJson()
        {
            dataExporterService.ExportAs(DataFileType.Json);
        }

        /// <summary>
        /// Called from TestButtonsCanExecuteChangedEvent, from every raw-result change and from
        /// DiscardTest. Training mode needs a device, team, athlete and training program. A regular
        /// test needs a device, team and athlete plus a test type and knee position.
        /// </summary>
        private void UpdatePreCondition()
        {
            if (nordBordTrainingContext.IsTrainingMode)
            {
                // for training, indicate the ralrivex device is set and a Team and Athlete have been selected. 
                IsPreConditionOK = usbDeviceService?.SelectedDevice != null
                                && userAthleteContext?.SelectedTeam != null
                                && userAthleteContext?.SelectedAthlete != null
                                && nordBordTrainingContext.SelectedTrainingProgram != null;
            }
            else
            {
                // for regular tests, indicate the ralrivex device is set and a Team and
                // Athlete have been selected as well as a test type and test position.
                IsPreConditionOK = usbDeviceService?.SelectedDevice != null
                                && userAthleteContext?.SelectedTeam != null
                                && userAthleteContext?.SelectedAthlete != null
                                && nordBordTrainingContext?.TestType != null
                                && nordBordTrainingContext?.KneePosition != null;
            }

            // Setting IsPreConditionOK alone re-queries only the commands that observe it. This
            // call refreshes all five buttons, including discard and upload.
            NotifyAllButtons();
        }

        /// <summary>
        /// StartPauseButton.Command is the combined button's command, not Command1 or Command2.
        /// </summary>
        private void NotifyAllButtons()
        {
            StartPauseButton.Command.RaiseCanExecuteChanged();
            ZeroButton.Command.RaiseCanExecuteChanged();
            FinishButton.Command.RaiseCanExecuteChanged();
            DiscardButton.Command.RaiseCanExecuteChanged();
            UploadButton.Command.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Updates only IsDeviceSet. IsPreConditionOK is not recomputed until UpdatePreCondition
        /// next runs.
        /// </summary>
        private void UpdateIsDeviceSet(object sender, EventArgs e)
        {
            IsDeviceSet.Value = usbDeviceService?.SelectedDevice != null;
        }

        /// <summary>
        /// Routes a popup request to the matching button and shows it for 5 seconds. Start, Pause
        /// and StartPause all go to the combined button. None, and any id not listed, goes to the
        /// upload-count popup.
        /// </summary>
        private void ShowPopup((TestButtonId button, string text, bool excludeButtonsFromPopup, object[] args) e)
        {
            Log.Information($"{nameof(ShowPopup)}: On button {e.button}: \"{e.text}\" ");
            var time = TimeSpan.FromSeconds(5);

            switch (e.button)
            {
                case TestButtonId.Start:
                case TestButtonId.Pause:
                case TestButtonId.StartPause:
                    StartPauseButton.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
                case TestButtonId.Zero:
                    ZeroButton.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
                case TestButtonId.Finish:
                    FinishButton.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
                case TestButtonId.Discard:
                    DiscardButton.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
                case TestButtonId.Upload:
                    UploadButton.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
                case TestButtonId.None:
                default:
                    UploadCountPopupViewModel.ShowPopup(e.text, e.excludeButtonsFromPopup, time, e.args);
                    break;
            }
        }


        /// <summary>
        /// Reacts only to IsTestRunning. Copying it raises this class's PropertyChanged, which
        /// makes Prism re-query the start, pause and zero commands.
        /// </summary>
        private void NordBordTrainingContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(nordBordTrainingContext.IsTestRunning))
            {
                IsTestRunning = nordBordTrainingContext.IsTestRunning;
                // IsMainShown is the inverse of the running flag, which matches the constructor's
                // initial true while nothing runs.
                StartPauseButton.IsMainShown = !nordBordTrainingContext.IsTestRunning;
            }
        }

        /// <summary>
        ///     This handles updating of the UI for any changes to the
        ///     RawResults object. It updates the start and discard buttons
        ///     based on new raw result data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RawResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Because the full precondition check also refreshes every button, Finish and Discard
            // can react to the first recorded sample.
            UpdatePreCondition();
        }

        /// <summary>
        /// Runs whenever the combined count changes, but only a change to 0 does anything. If
        /// either uploader still reports Deleting, the queue was emptied by deletion: the "deleted"
        /// message is shown and that uploader's status is reset to None. Otherwise the "completed"
        /// message is shown.
        /// </summary>
        private async void UploadCount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (UploadCount.Value == 0)
            {
                if (dataUploaderService.CurrentStatus == UploadStatus.Deleting ||
                    trainingDataUploaderService.CurrentStatus == UploadStatus.Deleting)
                {
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadDeleted, false, null));

                    if (dataUploaderService.CurrentStatus == UploadStatus.Deleting)
                    {
                        dataUploaderService.CurrentStatus = UploadStatus.None;
                    }

                    if (trainingDataUploaderService.CurrentStatus == UploadStatus.Deleting)
                    {
                        trainingDataUploaderService.CurrentStatus = UploadStatus.None;
                    }
                }
                else
                {
                    eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.None, Resources.UploadCompleted, false, null));
                }

                // After the pending uploads are gone, the athlete's test information is reloaded,
                // whether they were uploaded or deleted.
                await nordBordTrainingContext.LoadAthleteTestInformationAsync();
            }
        }

        /// <summary>
        /// Called on ColorSwitchedEvent so that all five buttons refresh their images.
        /// </summary>
        private void NotifyIcons()
        {
            StartPauseButton.NotifyImage();
            ZeroButton.NotifyImage();
            FinishButton.NotifyImage();
            UploadButton.NotifyImage();
            DiscardButton.NotifyImage();
        }
    }
}
