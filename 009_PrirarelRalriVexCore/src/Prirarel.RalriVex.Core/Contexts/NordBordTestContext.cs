/*
 * Holds the state of one left/right force test for the selected athlete and test type, and exposes
 * it to WPF bindings: the raw force trace, per-side repetition lists, stored or computed max and
 * average, notes, and settings such as sampling frequency and repetition threshold. The
 * service-taking constructor subscribes to aggregator events for team, athlete, test type, knee
 * position, baseline, refresh, logout and chart visibility. Those handlers reload test types from
 * cache or by download, and fetch the athlete's latest summary and force trace from the API unless
 * a test is running or has run. Collection handlers on the repetition lists hook each repetition's
 * PropertyChanged, so enabling or disabling a repetition re-raises Max, Average and the enabled
 * counts. InitializeAsync is expected after construction; UploadData turns the current state into
 * summary and force-trace DTOs and queues them.
 */
using LiveCharts;
using LiveCharts.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Core.Contexts
{
    public class NordBordTestContext : BindableBase, IContext
    {
        /// <summary>
        /// Sets defaults and creates the collections but leaves every service field null; the
        /// service-taking constructor chains here first and then assigns them.
        /// </summary>
        public NordBordTestContext()
        {
            // Assigns the field rather than Frequency, because the Frequency setter calls
            // storageService, which is still null at this point.
            frequency = 50;
            testId = Guid.NewGuid();
            testDate = DateTimeOffset.Now;

            RawForceTraceResults = new ObservableCollectionEx<RawForceData>();

            RepLeftResults = new ObservableCollection<Force>();
            // The handler re-raises the properties derived from this list and attaches
            // Item_PropertyChanged to every Force added, so toggling a repetition updates the
            // totals.
            RepLeftResults.CollectionChanged += RepLeftResultsCollectionChanged_EventHandler;

            RepRightResults = new ObservableCollection<Force>();
            RepRightResults.CollectionChanged += RepRightResultsCollectionChanged_EventHandler;

            // Each list gets its own lock object so that WPF bindings can observe changes raised
            // from threads other than the UI thread.
            BindingOperations.EnableCollectionSynchronization(RepLeftResults, new object());
            BindingOperations.EnableCollectionSynchronization(RepRightResults, new object());

            isTestRunning = false;
            isSelectionEnabled = true;
            isDataFromApi = false;

            isLeftVisible = true;
            isRightVisible = true;

            // LiveMax starts as an empty ForceSet rather than null; Clear resets it in the same
            // way.
            liveMax = new ForceSet();
        }

        /// <summary>
        /// Chaining to this() ensures the collections and their handlers exist before any
        /// subscribed event can reach a handler that touches them.
        /// </summary>
        public NordBordTestContext(
            AthleteContext athleteContext,
            NordBordTestHistoryContext nordBordTestHistoryContext,
            IDataUploaderService dataUploaderService,
            IEventAggregator eventAggregator,
            INordBordApiService nordBordApiService,
            INordBordService nordBordService,
            IStorageService storageService,
            IUSBDeviceService usbDeviceService) : this()
        {
            this.eventAggregator = eventAggregator;
            this.nordBordApiService = nordBordApiService;
            this.nordBordService = nordBordService;
            this.nordBordTestHistoryContext = nordBordTestHistoryContext;
            this.athleteContext = athleteContext;
            this.dataUploaderService = dataUploaderService;
            this.storageService = storageService;
            this.usbDeviceService = usbDeviceService;

            // Prism subscriptions keep weak references by default, so these subscriptions alone do
            // not keep the context alive, and the finalizer can still run.
            this.eventAggregator.GetEvent<BaselineEvent>().Subscribe(Baseline_EventHandler);
            this.eventAggregator.GetEvent<TeamSelectedEvent>().Subscribe(TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Subscribe(AthleteSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Subscribe(AthleteTestPositionSelected_EventHandler);
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Subscribe(TestTypeSelected_EventHandler);

            this.eventAggregator.GetEvent<RefreshEvent>().Subscribe(Refresh_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(Logout_EventHandler);

            this.eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Subscribe(ChartsSeriesVisibility_EventHandler);
        }

        /// <summary>
        /// Runs on the finalizer thread. The collection handlers are always detached; the event
        /// unsubscriptions are skipped when the parameterless constructor was used, since no
        /// aggregator was set.
        /// </summary>
        ~NordBordTestContext()
        {
            RepLeftResults.CollectionChanged -= RepLeftResultsCollectionChanged_EventHandler;
            RepRightResults.CollectionChanged -= RepRightResultsCollectionChanged_EventHandler;

            if (eventAggregator == null)
            {
                return;
            }

            eventAggregator.GetEvent<BaselineEvent>().Unsubscribe(Baseline_EventHandler);
            eventAggregator.GetEvent<TeamSelectedEvent>().Unsubscribe(TeamSelected_EventHandler);
            eventAggregator.GetEvent<AthleteSelectedEvent>().Unsubscribe(AthleteSelected_EventHandler);
            eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Unsubscribe(AthleteTestPositionSelected_EventHandler);
            eventAggregator.GetEvent<TestTypeSelectedEvent>().Unsubscribe(TestTypeSelected_EventHandler);

            eventAggregator.GetEvent<RefreshEvent>().Unsubscribe(Refresh_EventHandler);
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(Logout_EventHandler);

            eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Unsubscribe(ChartsSeriesVisibility_EventHandler);
        }

        public AppVersion AppVersion
        {
            get => appversion;
            set => SetProperty(ref appversion, value);
        }

        /// <summary>
        /// A stored average, set from an API summary and reset to null by Clear, takes precedence.
        /// While it is set, changes to the repetition lists do not alter the result. Without one,
        /// the average is computed when either side has repetitions; otherwise ForceSet.Zero is
        /// returned.
        /// </summary>
        public ForceSet Average
        {
            get
            {
                if (average != null)
                {
                    return average;
                }

                if (RepLeftResults?.Any() == true || RepRightResults?.Any() == true)
                {
                    return ForceSet.GetAverage(RepLeftResults, RepRightResults);
                }

                return ForceSet.Zero;
            }

            private set => SetProperty(ref average, value);
        }

        /// <summary>
        /// Prism runs the callback only when the value actually changes, so the test buttons
        /// re-check their CanExecute once per transition. A true value also blocks API data from
        /// replacing the current results and blocks athlete selection.
        /// </summary>
        public bool HasTestRun
        {
            get => hasTestRun;
            set
            {
                void action()
                {
                    eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
                }
                SetProperty(ref hasTestRun, value, action);
            }
        }

        public double? ImpulseThresholdFixed
        {
            // An unset threshold reads as 25 N, so the getter never returns null, and
            // GenerateAthleteTestSummary can call .Value on it.
            get => impulseThresholdFixed ?? 25;
            set
            {
                // Lifted comparisons with null are false, so null passes this check and resets the
                // getter to 25. A value of 10 or 700 is logged and rejected, and the previous
                // value is kept.
                if (value < 25 || value > 600)
                {
                    Log.Warning($"Unable to set {nameof(ImpulseThresholdFixed)} with value {value} N");
                    return;
                }
                SetProperty(ref impulseThresholdFixed, value);
            }
        }

        /// <summary>
        /// Frequency uses only the smallest and largest entries of this list, 50 and 400, as its
        /// bounds.
        /// </summary>
        public IReadOnlyCollection<int> AvailableFrequencies { get; } = new List<int> { 50, 100, 200, 400 }.AsReadOnly();

        public bool IsInitialized
        {
            get => isInitialized;
            private set => SetProperty(ref isInitialized, value);
        }

        public bool IsLeftVisible
        {
            get => isLeftVisible;
            set => SetProperty(ref isLeftVisible, value);
        }

        [Obsolete("Unused")]
        public bool IsMetric
        {
            get => isMetric;
            set => SetProperty(ref isMetric, value);
        }

        public bool IsRightVisible
        {
            get => isRightVisible;
            set => SetProperty(ref isRightVisible, value);
        }

        /// <summary>
        /// Has no setter; DownloadKneePositionAsync writes the field directly to mute position
        /// posting while it assigns a downloaded position.
        /// </summary>
        public bool IsPositionAllowedToUpdate
        {
            get => isPositionAllowedToUpdate;
        }

        public bool IsSelectionEnabled
        {
            get => isSelectionEnabled;
            set => SetProperty(ref isSelectionEnabled, value);
        }

        public bool IsTestFinished
        {
            get => isTestFinished;
            set => SetProperty(ref isTestFinished, value);
        }

        public bool IsTestRunning
        {
            get => isTestRunning;
            set => SetProperty(ref isTestRunning, value);
        }

        public KneePositionItem KneePosition
        {
            // Never returns null; an unset position reads as KneePositionItem.NA, which is why the
            // position handler checks the field instead.
            get => kneePosition ?? KneePositionItem.NA;
            set => SetProperty(ref kneePosition, value);
        }

        public ForceSet LiveMax
        {
            get => liveMax;
            set => SetProperty(ref liveMax, value);
        }

        public ForceSet Max
        {
            // Precedence is a stored max, then repetitions, then the raw trace, then zero. Unlike
            // Average, both sides must have repetitions; with only left repetitions the max comes
            // from the raw trace.
            get
            {
                if (max != null)
                {
                    return max;
                }

                if (RepLeftResults?.Any() == true && RepRightResults?.Any() == true)
                {
                    return ForceSet.GetMax(RepLeftResults, RepRightResults);
                }

                if (RawForceTraceResults?.Any() == true)
                {
                    return ForceSet.GetMax(RawForceTraceResults.Select(f => new ForceSet(f.LeftForce, f.RightForce)));
                }

                return ForceSet.Zero;
            }

            private set => SetProperty(ref max, value);
        }

        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value);
        }

        public ObservableCollectionEx<RawForceData> RawForceTraceResults
        {
            get => rawForceTraceResults;
            set => SetProperty(ref rawForceTraceResults, value);
        }

        /// <summary>
        /// A null backing field means no count was loaded, and it reads as 0. Changes re-raise the
        /// enabled count, because that count falls back to this value.
        /// </summary>
        public int RepLeftCount
        {
            get => repLeftCount ?? 0;
            set
            {
                void action()
                {
                    RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));
                }

                SetProperty(ref repLeftCount, value, action);
            }
        }

        public int RepRightCount
        {
            get => repRightCount ?? 0;
            set
            {
                void action()
                {
                    RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));
                }

                SetProperty(ref repRightCount, value, action);
            }
        }

        public int RepetitionLeftIsEnabledCount
        {
            // When no repetition objects exist, for example after only an API summary was applied,
            // the stored count is returned. Otherwise enabled repetitions are counted: 3
            // repetitions with 1 disabled gives 2.
            get
            {
                if (RepLeftResults?.Any() != true)
                {
                    return RepLeftCount;
                }

                return RepLeftResults.Count(r => r.IsEnabled);
            }
        }

        public int RepetitionRightIsEnabledCount
        {
            get
            {
                if (RepRightResults?.Any() != true)
                {
                    return RepRightCount;
                }

                return RepRightResults.Count(r => r.IsEnabled);
            }
        }

        public ObservableCollection<Force> RepLeftResults
        {
            get => repLeftResults;
            // Replacing the list raises its dependents. The CollectionChanged handler and
            // cross-thread synchronization are attached in the constructor to the initial list
            // only; this setter attaches neither.
            set
            {
                void action()
                {
                    RaisePropertyChanged(nameof(Max));
                    RaisePropertyChanged(nameof(Average));
                    RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));
                }

                SetProperty(ref repLeftResults, value, action);
            }
        }

        public ObservableCollection<Force> RepRightResults
        {
            get => repRightResults;
            set
            {
                void action()
                {
                    RaisePropertyChanged(nameof(Max));
                    RaisePropertyChanged(nameof(Average));
                    RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));
                }

                SetProperty(ref repRightResults, value, action);
            }
        }

        public int? RepThreshold
        {
            get
            {
                // An explicitly set threshold wins. Otherwise the first default entry matching the
                // current test type on either id field supplies RepDetection, giving null when no
                // entry matches or no test type is selected.
                return repThreshold
                    ?? Models.RepThreshold.Collection?.FirstOrDefault(r => r.TestTypeId == TestType?.Id || r.RepThresholdId == TestType?.TestTypeID)?.RepDetection;
            }
            set
            {
                // Persists the threshold under the "RepThreshold" key, and only when the value
                // changes. InitializeAsync therefore writes the just-read value back once, because
                // it changes the field from null.
                void raisePropertyChangedAction()
                {
                    storageService.SetSettings("RepThreshold", value.ToString());
                }

                SetProperty(ref repThreshold, value, raisePropertyChangedAction);
            }
        }

        public DateTimeOffset TestDate
        {
            get => testDate;
            set => SetProperty(ref testDate, value);
        }

        public Guid TestId
        {
            get => testId;
            set => SetProperty(ref testId, value);
        }

        public TestTypeItem TestType
        {
            get => testType;
            set
            {
                // Knee positions and the default repetition threshold depend on the selected test
                // type, so bindings to them are refreshed as well.
                void action()
                {
                    RaisePropertyChanged(nameof(KneePositions));
                    RaisePropertyChanged(nameof(KneePosition));
                    RaisePropertyChanged(nameof(RepThreshold));
                }

                SetProperty(ref testType, value, action);
            }
        }

        public ObservableCollection<TestTypeItem> TestTypes
        {
            get => testTypes;
            set => SetProperty(ref testTypes, value);
        }

        public int Frequency
        {
            get => frequency;
            set
            {
                // Out-of-range values fall back to the minimum instead of being clamped: 0 becomes
                // 50 and 800 becomes 50. A value such as 75 lies within 50–400 and is accepted
                // even though it is not in AvailableFrequencies.
                var min = AvailableFrequencies.Min();

                if (value < min || value > AvailableFrequencies.Max())
                {
                    value = min;
                }

                // Both this check and SetProperty's result gate the write, so storage is updated
                // only on a real change.
                if (frequency != value)
                {
                    if (SetProperty(ref frequency, value))
                    {
                        storageService.SetSettings(SettingKeys.NordBordFrequency, value.ToString());
                    }
                }
            }
        }

        public bool IsDataFromApi
        {
            get => isDataFromApi;
            set => SetProperty(ref isDataFromApi, value);
        }

        /// <summary>
        /// Both calibrations start as NaN, and UploadData copies them unchanged into the uploaded
        /// summary.
        /// </summary>
        public double LeftCalibration
        {
            get => leftCalibration;
            set => SetProperty(ref leftCalibration, value);
        }

        public double RightCalibration
        {
            get => rightCalibration;
            set => SetProperty(ref rightCalibration, value);
        }

        /// <summary>
        /// A per-instance collection built from the shared KneePositionItem list;
        /// DownloadKneePositionAsync matches downloaded positions against it by KneePositionID.
        /// </summary>
        public ObservableCollection<KneePositionItem> KneePositions { get; } = new(KneePositionItem.KneePositions);

        /// <summary>
        /// The settings are read before the test types load, and IsInitialized becomes true only
        /// after LoadTestTypesAsync finishes. A stored frequency outside 50–400 is replaced with 50
        /// by the setter.
        /// </summary>
        public virtual async Task InitializeAsync()
        {
            Frequency = await storageService.RetrieveSettingAsync<int>(SettingKeys.NordBordFrequency);
            RepThreshold = await storageService.RetrieveSettingAsync<int?>("RepThreshold");

            await LoadTestTypesAsync();
            IsInitialized = true;
        }

        public async Task<bool> AddTestTypeAsync(
            TestTypeItem testType,
            bool addToContext = true
            )
        {
            // Null types and the predefined default types are rejected before anything changes.
            if (testType == null)
            {
                Log.Error("AddTestTypeAsync Error: Unable to add empty Test Type");
                return false;
            }

            if (testType.IsDefaultNordBordTestType())
            {
                Log.Error($"{nameof(AddTestTypeAsync)} Error: Unable to delete add Test Type [{testType.Name} ({testType.Id})] with matching pre-defined Nordbord Test Type ID.");
                return false;
            }

            // Logout sets TestTypes to null, so the list is recreated here before the type is
            // added.
            if (TestTypes == null)
            {
                TestTypes = new ObservableCollection<TestTypeItem>();
            }

            if (addToContext)
            {
                //Add to TestTypes
                TestTypes.Add(testType);
            }

            // The new type becomes the selection before reordering. AddCustomTestPlaceholder
            // returns true only when it appended the custom entry and already reordered, so
            // ReorderTestTypes runs here only in the other case.
            TestType = testType;
            if (!AddCustomTestPlaceholder())
            {
                ReorderTestTypes();
            }

            // The local list and selection change before the service call, and they stay changed
            // when the call returns false.
            return await nordBordService.AddTestTypeAsync(athleteContext.SelectedTeamRegion, testType);
        }

        public async Task<bool> AppVersionCheckAsync()
        {
            var teamRegion = athleteContext.SelectedTeamRegion;
            // An invalid team region yields false without contacting the API.
            if (!teamRegion.IsValid)
            {
                return false;
            }

            var newAppVersion = await nordBordApiService.GetLatestVersionAsync(teamRegion);
            if (newAppVersion == null)
            {
                return false;
            }

            // The running assembly's version is written into the returned object, so AppVersion
            // holds both the current and the latest version.
            var currentBuildVersion = Assembly.GetExecutingAssembly().GetName().Version;
            newAppVersion.Version = currentBuildVersion.ToString();

            var latestVersion = new Version(newAppVersion.LatestVersion);
            newAppVersion.RequiresUpdate = latestVersion > currentBuildVersion;
            AppVersion = newAppVersion;

            return newAppVersion.RequiresUpdate;
        }

        /// <summary>
        /// Starts a new test with a fresh id and date, and empties the trace, repetitions, notes
        /// and stored totals. Test type, test type list, frequency and thresholds are kept.
        /// </summary>
        public virtual void Clear()
        {
            TestId = Guid.NewGuid();
            TestDate = DateTimeOffset.Now;

            RawForceTraceResults.Clear();

            RepLeftResults.Clear();
            // The count fields are reset directly to null, which reads as 0, and the notifications
            // are raised by hand.
            repLeftCount = null;
            RaisePropertyChanged(nameof(RepLeftCount));
            RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));

            RepRightResults.Clear();
            repRightCount = null;
            RaisePropertyChanged(nameof(RepRightCount));
            RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));

            Notes = null;

            LiveMax = new ForceSet();
            // Nulling the stored max and average makes their getters compute from the now-empty
            // lists again, which yields ForceSet.Zero.
            Max = null;
            Average = null;

            IsSelectionEnabled = true;
            IsDataFromApi = false;
        }

        public async Task<bool> DeleteTestTypeAsync(TestTypeItem testType)
        {
            if (testType == null)
            {
                Log.Error("DeleteTestTypeAsync Error: Unable to delete empty Test Type");
                return false;
            }

            if (testType.IsDefaultNordBordTestType())
            {
                Log.Error($"DeleteTestTypeAsync Error: Unable to delete pre-defined Nordbord Test Type [{testType.Name}].");
                return false;
            }

            // The type is matched by Id, so a different instance with the same Id is removed from
            // the list.
            var existingTestType = TestTypes?.FirstOrDefault(t => t.Id == testType.Id);
            if (existingTestType == null)
            {
                Log.Error($"DeleteTestTypeAsync Error: Test Type to delete does not exist in Context.");
                return false;
            }

            // The entry is removed locally before the service call, whatever the service returns.
            TestTypes.Remove(existingTestType);

            return await nordBordService.DeleteTestTypeAsync(
               athleteContext.SelectedTeamRegion,
               testType);
        }

        public async Task LoadAthleteTestInformationAsync(
            TeamRegion? teamRegion = null,
            Guid? athleteId = null,
            bool forceDownload = false)
        {
            try
            {
                // A newer call cancels the previous one's token, so a slower, superseded load
                // stops at its next cancellation check instead of overwriting newer results.
                if (athleteInformationCts != null)
                {
                    athleteInformationCts.Cancel();
                }

                athleteInformationCts = new();
                var cancellationToken = athleteInformationCts.Token;

                // Missing arguments are taken from the current team and athlete selection; a
                // missing athlete becomes Guid.Empty.
                teamRegion ??= athleteContext.SelectedTeamRegion;
                athleteId ??= athleteContext.SelectedAthlete?.Id ?? Guid.Empty;

                var shouldClear = !teamRegion.Value.IsValid || athleteId == Guid.Empty;
                // After clearing, the method still goes on to request history with these values.
                if (shouldClear)
                {
                    Clear();
                }

                var testTypeId = TestType?.Id ?? Guid.Empty;

                var testHistoriesDto = await nordBordApiService.GetTestHistoryAsync(
                    teamRegion.Value,
                    athleteId.Value,
                    testTypeId,
                    cancellationToken,
                    10);

                // Only the first history entry is used for the summary and force trace loaded
                // below.
                var lastTestHistory = testHistoriesDto?.FirstOrDefault();

                if (lastTestHistory == null)
                {
                    // Without any history, both this context and the history list are emptied so
                    // that nothing from a previous athlete or test type remains.
                    Clear();
                    nordBordTestHistoryContext.TestHistories.Clear();

                    return;
                }
                else
                {
                    // Checked before shared state is touched, so a superseded call leaves the
                    // history list alone.
                    cancellationToken.ThrowIfCancellationRequested();

                    nordBordTestHistoryContext.TestHistories.Clear();

                    nordBordTestHistoryContext.TestHistories.AddRange(testHistoriesDto);

                    // Forwards forceDownload only to the baseline request; the history, summary
                    // and trace requests here do not receive it.
                    await nordBordTestHistoryContext.GetTestBaselineAsync(
                        teamRegion.Value,
                        athleteId.Value,
                        testTypeId,
                        forceDownload);

                    // Live or just-recorded results are never replaced by downloaded data; the
                    // Apply methods repeat this check themselves.
                    if (!IsTestRunning && !HasTestRun)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var testSummaryDto = await nordBordApiService.GetTestSummaryAsync(
                            teamRegion.Value,
                            athleteId.Value,
                            lastTestHistory.TestId,
                            cancellationToken);

                        if (testSummaryDto != null)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            ApplyAthleteSummary(testSummaryDto);
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        var forceTraceDto = await nordBordApiService.GetForceTraceAsync(
                            teamRegion.Value,
                            athleteId.Value,
                            lastTestHistory.TestId,
                            cancellationToken);

                        if (forceTraceDto != null)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            ApplyAthleteTestForceTrace(forceTraceDto);

                            // Returns only after the trace is applied; the finally block still
                            // runs on this and every other exit path.
                            return;
                        }
                    }
                    else
                    {
                        Log.Warning($"{nameof(LoadAthleteTestInformationAsync)}: Skipped loading test summary and force trace, because test is currently running.");
                    }
                }
            }
            catch (TaskCanceledException e)
            {
                Log.Information(e, "{LoadAthleteTestInformationAsync} Cancelled:", nameof(LoadAthleteTestInformationAsync));
            }
            catch (OperationCanceledException e)
            {
                Log.Information(e, "{LoadAthleteTestInformationAsync} Cancelled:", nameof(LoadAthleteTestInformationAsync));
            }
            finally
            {
                // Runs on every exit, including cancellation, so the test buttons always
                // re-evaluate after a load attempt.
                eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
            }
        }

        public async Task LoadTestTypesAsync(bool forceDownload = false)
        {
            try
            {
                // Publishing false at the start and true in the finally block brackets the
                // refresh, including the early return and error paths.
                eventAggregator.GetEvent<TestTypeRefreshEvent>().Publish(false);

                // The selected Id is saved before the list is cleared, so the same type can be
                // re-selected by Id afterwards.
                var selectedTestTypeId = TestType?.Id ?? Guid.Empty;

                if (TestTypes?.Any() == true)
                {
                    TestTypes.Clear();
                }

                var teamRegion = athleteContext.SelectedTeamRegion;
                // The list stays cleared for an invalid team region, while TestType keeps its
                // current value.
                if (!teamRegion.IsValid)
                {
                    Log.Warning("LoadTestTypesAsync : SelectedTeamId is empty");
                    return;
                }

                IEnumerable<TestTypeItem> testTypesDtos;
                // forceDownload chooses a network download; otherwise the cached list is used.
                if (forceDownload)
                {
                    testTypesDtos = await nordBordService.DownloadTestTypesAsync(athleteContext.SelectedTeamRegion);
                }
                else
                {
                    testTypesDtos = await nordBordService.RetrieveTestTypesFromCache(athleteContext.SelectedTeamRegion);
                }

                if (testTypesDtos?.Any() == true)
                {
                    try
                    {
                        TestTypes?.Clear();

                        // Sorted by name. The placeholder step below then ensures the custom entry
                        // exists and sits last.
                        TestTypes = new ObservableCollection<TestTypeItem>(testTypesDtos.OrderBy(x => x.Name));

                        if (!AddCustomTestPlaceholder())
                        {
                            ReorderTestTypes();
                        }

                        if (selectedTestTypeId != Guid.Empty)
                        {
                            // Re-selects by Id. If the type is no longer in the list, TestType
                            // becomes null.
                            TestType = TestTypes?.FirstOrDefault(t => t.Id == selectedTestTypeId);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "LoadTestTypesAsync Error");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "LoadTestTypesAsync Error:");
            }
            finally
            {
                eventAggregator.GetEvent<TestTypeRefreshEvent>().Publish(true);
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Sorts by name into a new collection and moves the custom entry to the end: [Beta,
        /// custom, Alpha] becomes [Alpha, Beta, custom]. The backing field must not be null,
        /// because OrderBy throws on a null source.
        /// </summary>
        public void ReorderTestTypes()
        {
            var tmpTestTypes = testTypes.OrderBy(x => x.Name);
            TestTypes = new ObservableCollection<TestTypeItem>(tmpTestTypes);

            TestTypeItem customTestType = TestTypes?.FirstOrDefault(t => t.IsCustomNordBordTestType());
            if (customTestType != null)
            {
                TestTypes.Remove(customTestType);
                TestTypes.Add(customTestType);
                // Raised again because the Remove and Add calls changed the collection after the
                // TestTypes assignment had already notified.
                RaisePropertyChanged(nameof(TestTypes));
            }
        }

        /// <summary>
        /// SelectedAthlete must be set, since its Id is read directly. The force trace may be null
        /// when GenerateAthleteTestForceTrace fails its checks, and it is passed on as it is. The
        /// result is the queueing outcome, not an upload result.
        /// </summary>
        public async Task<bool> UploadData()
        {
            var teamId = athleteContext.SelectedTeamId;
            var athleteId = athleteContext.SelectedAthlete.Id;

            var athleteTestSummaryDto = GenerateAthleteTestSummary(athleteId);
            athleteTestSummaryDto.LeftCalibration = LeftCalibration;
            athleteTestSummaryDto.RightCalibration = RightCalibration;

            var athleteTestForceTraceDto = GenerateAthleteTestForceTrace(athleteId);

            return await dataUploaderService.QueueAsync(
                athleteTestForceTraceDto,
                athleteTestSummaryDto,
                nordBordTestHistoryContext.UseNextTestAsBaseline,
                teamId,
                athleteId,
                this.TestId,
                null);
        }

        /// <summary>
        /// Unless ignoreError is set, returns null when the test type or its Id, the TestId, or the
        /// trace is missing or empty. ToArray takes a snapshot of the trace at this moment.
        /// </summary>
        internal NordBordAthleteTestForceTrace GenerateAthleteTestForceTrace(
            Guid? athleteId = null,
            bool ignoreError = false)
        {
            if (!ignoreError)
            {
                if (TestType == null
                    || TestType.Id == Guid.Empty
                    || TestId == Guid.Empty
                    || RawForceTraceResults == null
                    || !RawForceTraceResults.Any())
                {
                    Log.Warning("Unable to GenerateAthleteTestForceTrace");
                    return null;
                }
            }

            var selectedDevice = usbDeviceService?.SelectedDevice;

            var dto = new NordBordAthleteTestForceTrace
            {
                TestTypeId = TestType?.Id ?? Guid.Empty,
                TestId = TestId,
                Forces = RawForceTraceResults?.ToArray(),
                Notes = Notes,
                TestDateUTC = TestDate.UtcDateTime,
                Device = selectedDevice?.SelectDeviceFriendlyName ?? "NordBord",
                AthleteId = athleteId ?? Guid.Empty,
            };

            return dto;
        }

        internal NordBordAthleteTestSummary GenerateAthleteTestSummary(Guid? athleteId = null)
        {
            // Repetitions on either side select the computed or stored Max; otherwise the running
            // LiveMax is used.
            var maxValue = RepLeftResults?.Any() == true || RepRightResults?.Any() == true ? Max : LiveMax;

            var average = this.Average;

            // Impulse per side is computed from the raw trace using the threshold, which defaults
            // to 25, and the current Frequency. A null trace gives 0.
            var left = RawForceTraceResults?.Select(f => f.LeftForce).CalculateImpulse(ImpulseThresholdFixed.Value, true, Frequency) ?? 0;
            var right = RawForceTraceResults?.Select(f => f.RightForce).CalculateImpulse(ImpulseThresholdFixed.Value, true, Frequency) ?? 0;

            // DefaultIfEmpty keeps Max from throwing when no repetition is enabled. The raw-trace
            // torque is used only when the repetition list is null or the selected torque is null.
            var leftTorque = RepLeftResults?
                .Where(r => r.IsEnabled)
                .DefaultIfEmpty(Force.Zero)
                .Max(r => r?.Torque) ?? RawForceTraceResults?.Max(f => f?.LeftTorque ?? 0) ?? 0;

            var rightTorque = RepRightResults?
                .Where(r => r.IsEnabled)
                .DefaultIfEmpty(Force.Zero)
                .Max(r => r?.Torque) ?? RawForceTraceResults?.Max(f => f?.RightTorque ?? 0) ?? 0;

            var repsLeft = RepetitionLeftIsEnabledCount;
            var repRight = RepetitionRightIsEnabledCount;

            // When the chosen value equals ForceSet.Zero, for example when no live test ran after
            // API data was loaded, a different Max, such as a stored summary max, replaces it.
            if (maxValue == ForceSet.Zero && maxValue != Max)
            {
                maxValue = Max;
            }

            if (repsLeft == 0 && repsLeft != RepLeftCount)
            {
                repsLeft = RepLeftCount;
            }
            if (repRight == 0 && repRight != RepRightCount)
            {
                repRight = RepRightCount;
            }

            // As in the force trace, the device name falls back to "NordBord".
            var selectedDevice = usbDeviceService?.SelectedDevice;

            var dto = new NordBordAthleteTestSummary
            {
                TestId = TestId,
                LeftMaxForce = maxValue?.Left ?? 0.0,
                RightMaxForce = maxValue?.Right ?? 0.0,

                LeftAvgForce = average?.Left ?? 0.0,
                RightAvgForce = average?.Right ?? 0.0,

                LeftImpulse = left,
                RightImpulse = right,

                LeftTorque = leftTorque,
                RightTorque = rightTorque,

                TestTypeId = TestType?.Id ?? Guid.Empty,

                Notes = Notes,

                Device = selectedDevice?.SelectDeviceFriendlyName ?? "NordBord",

                TestDateUTC = TestDate.UtcDateTime,
                AddedUTC = DateTime.UtcNow,

                AthleteId = athleteId ?? Guid.Empty,

                LeftRepetitions = RepetitionLeftIsEnabledCount,
                RightRepetitions = RepetitionRightIsEnabledCount,
            };

            return dto;
        }

        protected async Task DownloadKneePositionAsync(Guid testTypeId)
        {
            // Requires a valid team region, a selected athlete and a real test type Id; otherwise
            // only a warning is logged.
            if (!athleteContext.SelectedTeamRegion.IsValid
                || athleteContext.SelectedAthlete == null
                || testTypeId == Guid.Empty)
            {
                Log.Warning($"DownloadKneePositionAsync: Empty parameters.");
                return;
            }

            try
            {
                var position = await nordBordService.DownloadAthleteTestPositionAsync(
                    athleteContext.SelectedTeamRegion,
                    athleteContext.SelectedAthlete.Id,
                    testTypeId);

                // The cached position is used only when the download returns nothing.
                if (position == null)
                {
                    position = await nordBordService.RetrieveAthleteTestPositionFromCache(
                        athleteContext.SelectedTeamRegion,
                        athleteContext.SelectedAthlete.Id,
                        testTypeId);
                }

                // While false, AthleteTestPositionSelected_EventHandler returns without posting,
                // so any position event handled during the assignment below does not send the
                // downloaded position back to the API.
                isPositionAllowedToUpdate = false;
                if (position != null)
                {
                    // Matches by KneePositionID. When nothing matches, the field becomes null and
                    // the getter reports NA.
                    KneePosition = KneePositions.FirstOrDefault(k => k.KneePositionID == position.Knee.KneePositionID);
                }
                else
                {
                    KneePosition = null;
                }

                // Because the KneePosition getter never returns null, NA's name is published when
                // no position is known.
                eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Publish(KneePosition?.Name);
                eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
                isPositionAllowedToUpdate = true;
            }
            catch (TaskCanceledException e)
            {
                Log.Information(e, "{DownloadKneePositionAsync} Cancelled:", nameof(DownloadKneePositionAsync));
            }
            catch (OperationCanceledException e)
            {
                Log.Information(e, "{DownloadKneePositionAsync} Cancelled:", nameof(DownloadKneePositionAsync));
            }
        }

        private bool AddCustomTestPlaceholder()
        {
            // TestTypes must not be null here; a null list passes this check and then fails on
            // Add. Returns true only when it appended the custom entry and reordered, which tells
            // callers they need not reorder again.
            if (TestTypes?.Any(t => t.IsCustomNordBordTestType()) != true)
            {
                TestTypes.Add(new TestTypeItem(TestConstants.CustomNordBordTest));
                ReorderTestTypes();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Modifies current test context values, based on athleteSummary dtos.
        /// </summary>
        /// <returns>True on success, false on error</returns>
        private bool ApplyAthleteSummary(NordBordAthleteTestSummary testSummary)
        {
            // Returns false rather than throwing, so a missing summary leaves the current values
            // untouched.
            if (testSummary == null)
            {
                Log.Debug($"{nameof(ApplyAthleteSummary)}: testSummary argument is null.");
                return false;
            }

            if (IsTestRunning || HasTestRun)
            {
                Log.Warning($"ApplyAthleteSummary Warning: Unable to apply Athlete Summary when the test is currently running.");
                return false;
            }

            try
            {
                TestId = testSummary.TestId;
                Notes = testSummary.Notes;

                // SpecifyKind only marks the value as UTC without shifting it; ToLocalTime then
                // converts. For example, 12:00 UTC on a UTC+2 machine becomes 14:00.
                TestDate = DateTime.SpecifyKind(testSummary.TestDateUTC, DateTimeKind.Utc).ToLocalTime();

                // A stored Max and Average take precedence in their getters until Clear nulls
                // them, so the downloaded totals are shown even though no repetitions are loaded.
                Max = new ForceSet(
                    testSummary.LeftMaxForce,
                    testSummary.RightMaxForce,
                    null,
                    TestDate);

                Average = new ForceSet(
                    testSummary.LeftAvgForce,
                    testSummary.RightAvgForce,
                    null,
                    TestDate);

                // With no repetition objects loaded, the enabled-count properties report these
                // stored counts.
                RepLeftCount = testSummary.LeftRepetitions;
                RepRightCount = testSummary.RightRepetitions;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Unable to complete {nameof(ApplyAthleteSummary)} with parameter {testSummary}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Modifies current test context values, based on athleteForceTrace dtos.
        /// </summary>
        private bool ApplyAthleteTestForceTrace(NordBordAthleteTestForceTrace forceTrace)
        {
            if (forceTrace == null)
            {
                Log.Debug($"{nameof(ApplyAthleteTestForceTrace)}: forceTrace argument is null.");
                return false;
            }

            // A trace from another device is still applied; the check only adds a debug log.
            if (!forceTrace.Device.IsNordBordDeviceString())
            {
                Log.Debug($"{nameof(ApplyAthleteTestForceTrace)}: forceTrace device '{forceTrace.Device}' is not a Nordbord - displaying anyway.");
            }

            if (IsTestRunning || HasTestRun)
            {
                Log.Warning($"ApplyAthleteTestForceTrace Warning: Unable to apply Athlete Summary when the test is currently running.");
                return false;
            }

            TestId = forceTrace.TestId;
            TestDate = DateTime.SpecifyKind(forceTrace.TestDateUTC, DateTimeKind.Utc).ToLocalTime();
            Notes = forceTrace.Notes;
            // Marks the displayed trace as downloaded; Clear sets this back to false.
            IsDataFromApi = true;

            RawForceTraceResults?.Clear();
            // New RawForceData objects are built from the DTO entries rather than reusing them; a
            // null trace collection is skipped.
            RawForceTraceResults?.AddRange(forceTrace.Forces.Select(f => new RawForceData
            {
                LeftForce = f.LeftForce,
                RightForce = f.RightForce,
                LeftTorque = f.LeftTorque,
                RightTorque = f.RightTorque,
                Ticks = f.Ticks
            }));

            return true;
        }

        /// <summary>
        /// An async void event handler: cancellation is logged, and any other exception escapes to
        /// the synchronization context. History is loaded before the knee position, which needs the
        /// selected test type.
        /// </summary>
        private async void AthleteSelected_EventHandler(string athleteName = null)
        {
            try
            {
                if (IsTestRunning || HasTestRun)
                {
                    Log.Error($"{nameof(AthleteSelected_EventHandler)} Erorr: Test is currently running, so it is impossible to select new Athlete");
                    return;
                }

                await LoadAthleteTestInformationAsync();

                if (TestType != null && athleteContext.SelectedAthlete != null)
                {
                    await DownloadKneePositionAsync(TestType.Id);
                }
            }
            catch (TaskCanceledException e)
            {
                Log.Information(e, "{AthleteSelected_EventHandler} Cancelled:", nameof(AthleteSelected_EventHandler));
            }
            catch (OperationCanceledException e)
            {
                Log.Information(e, "{AthleteSelected_EventHandler} Cancelled:", nameof(AthleteSelected_EventHandler));
            }
        }

        private async void AthleteTestPositionSelected_EventHandler(string obj)
        {
            if (!isPositionAllowedToUpdate)
            {
                return;
            }

            // Checks the field rather than the property, so the NA fallback is never posted.
            if (kneePosition == null)
            {
                return;
            }

            if (TestType == null)
            {
                return;
            }

            // Posts only with a complete selection; missing pieces return silently.
            if (athleteContext.SelectedAthlete == null ||
                athleteContext.SelectedTeam == null)
            {
                return;
            }

            await nordBordApiService.AddTestPositionAsync(
                athleteContext.SelectedTeamRegion,
                athleteContext.SelectedAthlete.Id,
                TestType.Id,
                kneePosition.KneePositionID);
        }

        private async void Baseline_EventHandler(BaselineEventArgs arg)
        {
            var teamRegion = athleteContext.SelectedTeamRegion;
            var athleteId = athleteContext.SelectedAthlete?.Id ?? Guid.Empty;
            var testTypeId = TestType?.Id ?? Guid.Empty;

            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                Log.Warning("Baseline_EventHandler Error: Parameters are empty.");
                Log.Warning($"Team Id [{teamRegion.TeamId}], Athlete Id [{athleteId}], Test Type [{testTypeId}]");
                return;
            }

            // Without an inner baseline, the current baseline is sent again unchanged after the
            // notifications.
            if (arg.Inner != null)
            {
                nordBordTestHistoryContext.Baseline = arg.Inner;
            }

            nordBordTestHistoryContext.NotifyFeatured();
            nordBordTestHistoryContext.NotifyBaseline();

            await nordBordApiService.AddTestBaselineAsync(
                nordBordTestHistoryContext.Baseline,
                teamRegion,
                athleteId,
                testTypeId);
        }

        /// <summary>
        /// One handler is shared by every repetition on both sides, and the sender's side is not
        /// checked, so a plain IsEnabled change refreshes both sides' totals.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLeftEnabled":
                    RaisePropertyChanged(nameof(RepLeftResults));
                    RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));
                    RaisePropertyChanged(nameof(Max));
                    RaisePropertyChanged(nameof(Average));
                    break;
                case "IsRightEnabled":
                    RaisePropertyChanged(nameof(RepRightResults));
                    RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));
                    RaisePropertyChanged(nameof(Max));
                    RaisePropertyChanged(nameof(Average));
                    break;
                case nameof(Force.IsEnabled):
                    RaisePropertyChanged(nameof(RepLeftResults));
                    RaisePropertyChanged(nameof(RepRightResults));
                    RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));
                    RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));
                    RaisePropertyChanged(nameof(Max));
                    RaisePropertyChanged(nameof(Average));
                    break;
            }
        }

        private void Logout_EventHandler()
        {
            // Clear resets the test data; the test type list and selection are then dropped too,
            // and AddTestTypeAsync will recreate the list later.
            this.Clear();

            if (TestTypes != null)
            {
                TestTypes.Clear();
                TestTypes = null;
            }

            TestType = null;
        }

        private void RepLeftResultsCollectionChanged_EventHandler(object o, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(RepLeftResults));
            RaisePropertyChanged(nameof(Max));
            RaisePropertyChanged(nameof(Average));
            RaisePropertyChanged(nameof(RepetitionLeftIsEnabledCount));

            // Added repetitions get the item handler, and removed ones lose it; without this,
            // toggling a repetition would not update the totals.
            if (e.NewItems != null)
            {
                foreach (Force item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Force item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        private void RepRightResultsCollectionChanged_EventHandler(object o, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(RepRightResults));
            RaisePropertyChanged(nameof(Max));
            RaisePropertyChanged(nameof(Average));
            RaisePropertyChanged(nameof(RepetitionRightIsEnabledCount));

            if (e.NewItems != null)
            {
                foreach (Force item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Force item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Test types load first, so the selected type is re-resolved before the history request
        /// reads TestType.Id.
        /// </summary>
        private async void Refresh_EventHandler()
        {
            await LoadTestTypesAsync(true);
            await LoadAthleteTestInformationAsync(forceDownload: true);
        }

        /// <summary>
        /// Same order as an athlete selection: history first, then the knee position for the
        /// selected type.
        /// </summary>
        private async void TestTypeSelected_EventHandler(string obj)
        {
            try
            {
                await LoadAthleteTestInformationAsync();

                if (athleteContext.SelectedAthlete != null && TestType != null)
                {
                    await DownloadKneePositionAsync(TestType.Id);
                }
            }
            catch (TaskCanceledException e)
            {
                Log.Information(e, "{AthleteSelected_EventHandler} Cancelled:", nameof(AthleteSelected_EventHandler));
            }
            catch (OperationCanceledException e)
            {
                Log.Information(e, "{AthleteSelected_EventHandler} Cancelled:", nameof(AthleteSelected_EventHandler));
            }
        }

        private async void TeamSelected_EventHandler((Team team, bool) e)
        {
            // The boolean in the event tuple is passed through as forceDownload.
            await LoadTestTypesAsync(e.Item2);
        }

        private void ChartsSeriesVisibility_EventHandler(ChartsSeriesVisibilityEventArgument arg)
        {
            if (arg == null)
            {
                return;
            }

            // For each side, an explicit value takes precedence over a toggle request. With
            // IsInnerLeftVisible null, ToggleInnerLeftVisibility true and the left side currently
            // visible, it becomes hidden.
            if (arg.IsInnerLeftVisible != null)
            {
                IsLeftVisible = arg.IsInnerLeftVisible.Value;
            }
            else if (arg.ToggleInnerLeftVisibility)
            {
                IsLeftVisible = !IsLeftVisible;
            }

            if (arg.IsInnerRightVisible != null)
            {
                IsRightVisible = arg.IsInnerRightVisible.Value;
            }
            else if (arg.ToggleInnerRightVisibility)
            {
                IsRightVisible = !IsRightVisible;
            }
        }

        #region Fields

        private readonly IEventAggregator eventAggregator;
        private readonly INordBordApiService nordBordApiService;
        private readonly INordBordService nordBordService;
        private readonly NordBordTestHistoryContext nordBordTestHistoryContext;

        private readonly AthleteContext athleteContext;
        private readonly IDataUploaderService dataUploaderService;
        private readonly IStorageService storageService;
        private readonly IUSBDeviceService usbDeviceService;


        private AppVersion appversion;
        private bool hasTestRun;
        /// <summary>
        /// Null reads as 25 through ImpulseThresholdFixed.
        /// </summary>
        private double? impulseThresholdFixed;
        private bool isInitialized;
        private bool isLeftVisible;
        private bool isMetric;
        private bool isRightVisible;
        private bool isSelectionEnabled;
        private bool isTestFinished;
        private bool isTestRunning;
        private DateTimeOffset testDate;

        private ForceSet average;
        private ForceSet liveMax;
        private ForceSet max;
        private Guid testId;
        /// <summary>
        /// Null means no count was loaded; the RepLeftCount and RepRightCount getters read it as 0.
        /// </summary>
        private int? repLeftCount;
        private int? repRightCount;
        private KneePositionItem kneePosition;

        /// <summary>
        /// Starts true, so position changes are posted unless DownloadKneePositionAsync has
        /// temporarily turned this off.
        /// </summary>
        bool isPositionAllowedToUpdate = true;
        private ObservableCollection<Force> repLeftResults;
        private ObservableCollection<Force> repRightResults;
        private ObservableCollection<TestTypeItem> testTypes;
        private ObservableCollectionEx<RawForceData> rawForceTraceResults;
        private string notes;
        private TestTypeItem testType;
        private int? repThreshold;
        private int frequency;
        private bool isDataFromApi;
        private double leftCalibration = double.NaN;
        private double rightCalibration = double.NaN;

        /// <summary>
        /// Replaced on every history load; the previous instance is cancelled so that only the
        /// newest load applies its results.
        /// </summary>
        private CancellationTokenSource athleteInformationCts;

        #endregion Fields
    }
}
