/*
 * Holds the state of one groin-bar force test for WPF binding: the chosen test type and test
 * position, the bar, paddle, foot and rotation settings, the raw four-channel force samples, the
 * per-repetition results, and the maximum, average and count figures derived from them. Prism
 * events for team, athlete, test type, refresh, logout, baseline and chart visibility drive it,
 * and their handlers chain the exercise-config finder, test-type loading, athlete position
 * download and athlete history loading in that order. Summary values loaded from services sit in
 * nullable fields that shadow the figures computed from the collections until Clear or
 * ClearSummary sets them back to null. InitializeAsync must run first, because LoadTestTypesAsync
 * returns at once until it sets the flag that allows loading. For upload, the current state is
 * turned back into a summary and a force trace and queued with the data uploader.
 */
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
using Prism.Events;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Projections;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.Core.Contexts
{
    /// <summary>
    /// Change notification comes from Prism's BindableBase. Many members are computed getters with
    /// no backing notification of their own, so the setters and collection handlers below raise
    /// those names by hand whenever an input they read changes.
    /// </summary>
    public class GroinBarTestContext : BindableBase, IContext
    {
        private readonly AthleteContext athleteContext;
        private readonly IDataUploaderService dataUploaderService;
        private readonly IEventAggregator eventAggregator;
        private readonly IGroinBarApiService groinBarApiService;
        private readonly IGroinBarService groinBarService;
        private readonly IGroinBarExerciseConfigService groinBarExerciseConfigService;
        private readonly GroinBarTestHistoryContext groinBarTestHistoryContext;
        private readonly IStorageService storageService;
        private readonly IUSBDeviceService usbDeviceService;
        /// <summary>
        /// Stays null until UpdateExerciseConfigFinderAsync runs on team selection or refresh;
        /// flattening test types and picking an ExerciseConfig both pass it on, so its state
        /// affects what those produce.
        /// </summary>
        private IGroinBarExerciseConfigFinder exerciseConfigFinder;
        private AppVersion appVersion;
        private BarPosition barPosition;
        private bool hasTestRun;
        /// <summary>
        /// Null means unset; the ImpulseThresholdFixed getter then reports 25 instead.
        /// </summary>
        private double? impulseThresholdFixed;
        /// <summary>
        /// Tri-state: the position lists treat null as attached, and the checks written as
        /// "!isBarFrameAttached ?? false" are true only when the value is explicitly false.
        /// </summary>
        private bool? isBarFrameAttached;
        private bool isDataFromApi;
        /// <summary>
        /// Null hides rotation entirely (RotationPositions returns null and IsRotationVisible is
        /// false); true or false chooses which rotation list is offered.
        /// </summary>
        private bool? isFullListOfRotationPositions;
        private bool isInitialized;
        private bool isLoadTestTypes;
        /// <summary>
        /// While false, AthleteTestPositionSelected_EventHandler ignores position-selected events;
        /// DownloadAthletePositionAsync clears it around the span in which it writes downloaded
        /// positions into the selection properties.
        /// </summary>
        private bool isPositionAllowedToUpdate = true;
        private bool isInnerLeftVisible;
        private bool isInnerRightVisible;
        private bool isMetric;
        private bool isOuterLeftVisible;
        private bool isOuterRightVisible;
        private bool isSelectionEnabled;
        private bool isTestFinished;
        private bool isTestRunning;
        private DateTimeOffset testDate;
        private FlattenedTestTypeWithPositionItem flattenedTestType;
        private ExerciseConfig exerciseConfig;
        private FootPositionWithImage footPosition;
        private ForceSet averageAbduction;
        private ForceSet averageAdduction;
        private ForceSet liveMaxAbduction;
        private ForceSet liveMaxAdduction;
        private ForceSet maxAbduction;
        private ForceSet maxAdduction;
        private Guid testId;
        private int frequency;
        private int repLeftAbductionCount;
        private int repLeftAdductionCount;
        private int repRightAbductionCount;
        private int repRightAdductionCount;
        private ObservableCollection<Force> repLeftAbductionResults;
        private ObservableCollection<Force> repLeftAdductionResults;
        private ObservableCollection<Force> repRightAbductionResults;
        private ObservableCollection<Force> repRightAdductionResults;
        private ObservableCollection<TestPositionItem> customTestPositions;
        private ObservableCollection<TestPositionItem> dynoTestPositions;
        private ObservableCollection<FlattenedTestTypeWithPositionItem> flattenedTestTypes;
        private ObservableCollection<TestTypeWithPositionItem> testTypes;
        /// <summary>
        /// Each entry is one sample with inner and outer, left and right forces; it feeds impulse
        /// calculation, the fallback maxima when there are no repetitions, and the uploaded force
        /// trace.
        /// </summary>
        private ObservableCollectionEx<RawForceDataExtended> rawResultsForFourInputs;
        private PaddlePosition paddlePosition;
        private RotationPosition rotationPosition;
        private bool isDefaultPosition;
        private string notes;
        /// <summary>
        /// Null means no stored choice; the RepThreshold getter then looks up a default for the
        /// selected test type.
        /// </summary>
        private int? repThreshold;
        /// <summary>
        /// Replaced by every LoadAthleteTestInformationAsync call after cancelling the previous
        /// one, so an older load that is still awaiting stops at its next cancellation check
        /// instead of writing stale results.
        /// </summary>
        private CancellationTokenSource athleteInformationCts;

        /// <summary>
        /// Builds every collection and default the class relies on; services stay null here and are
        /// assigned only by the other constructor, which chains to this one.
        /// </summary>
        public GroinBarTestContext()
        {
            // 50 is the lowest entry of AvailableFrequencies; InitializeAsync later replaces it
            // with the stored setting.
            this.frequency = 50;
            this.testId = Guid.NewGuid();
            this.testDate = DateTimeOffset.Now;

            this.rawResultsForFourInputs = new ObservableCollectionEx<RawForceDataExtended>();

            this.repLeftAdductionResults = new ObservableCollection<Force>();
            this.repRightAdductionResults = new ObservableCollection<Force>();
            this.repLeftAbductionResults = new ObservableCollection<Force>();
            this.repRightAbductionResults = new ObservableCollection<Force>();

            // Each collection gets its own lock object so WPF bindings can read a collection that
            // is changed from a non-UI thread; the binding system locks on that object when it
            // touches the collection.
            BindingOperations.EnableCollectionSynchronization(this.rawResultsForFourInputs, new object());

            BindingOperations.EnableCollectionSynchronization(this.repLeftAdductionResults, new object());
            BindingOperations.EnableCollectionSynchronization(this.repRightAdductionResults, new object());
            BindingOperations.EnableCollectionSynchronization(this.repLeftAbductionResults, new object());
            BindingOperations.EnableCollectionSynchronization(this.repRightAbductionResults, new object());

            // Every repetition collection gets three handlers, invoked in subscription order:
            // CollectionChanged_Handler hooks IsEnabled changes on added items, the
            // Update...MaxAndAverage handler re-raises the direction's maximum, average and
            // enabled counts, and the specific handler re-raises the collection property and its
            // enabled count.
            this.repLeftAdductionResults.CollectionChanged += this.CollectionChanged_Handler;
            this.repLeftAdductionResults.CollectionChanged += this.UpdateAdductionMaxAndAverage;
            this.repLeftAdductionResults.CollectionChanged += this.RepLeftAdductionResults_CollectionChanged;

            this.repRightAdductionResults.CollectionChanged += this.CollectionChanged_Handler;
            this.repRightAdductionResults.CollectionChanged += this.UpdateAdductionMaxAndAverage;
            this.repRightAdductionResults.CollectionChanged += this.RepRightAdductionResults_CollectionChanged;

            this.repLeftAbductionResults.CollectionChanged += this.CollectionChanged_Handler;
            this.repLeftAbductionResults.CollectionChanged += this.UpdateAbductionMaxAndAverage;
            this.repLeftAbductionResults.CollectionChanged += this.RepLeftAbductionResults_CollectionChanged;

            this.repRightAbductionResults.CollectionChanged += this.CollectionChanged_Handler;
            this.repRightAbductionResults.CollectionChanged += this.UpdateAbductionMaxAndAverage;
            this.repRightAbductionResults.CollectionChanged += this.RepRightAbductionResults_CollectionChanged;

            // All four chart series start visible; ChartsSeriesVisibility_EventHandler changes
            // them afterwards.
            this.isTestRunning = false;
            this.isSelectionEnabled = true;
            this.isDataFromApi = false;
            this.liveMaxAbduction = new ForceSet();
            this.liveMaxAdduction = new ForceSet();

            this.isInnerLeftVisible = true;
            this.isInnerRightVisible = true;
            this.isOuterLeftVisible = true;
            this.isOuterRightVisible = true;
        }

        /// <summary>
        /// Stores the services and subscribes the event handlers; the handlers and most public
        /// methods use these services, so the parameterless constructor alone leaves them unusable.
        /// </summary>
        public GroinBarTestContext(AthleteContext athleteContext, GroinBarTestHistoryContext groinBarTestHistoryContext, IDataUploaderService dataUploaderService, IEventAggregator eventAggregator, IGroinBarApiService groinBarApiService, IGroinBarService groinBarService, IGroinBarExerciseConfigService groinBarExerciseConfigService, IStorageService storageService, IUSBDeviceService usbDeviceService)
            : this()
        {
            this.athleteContext = athleteContext;
            this.dataUploaderService = dataUploaderService;
            this.eventAggregator = eventAggregator;
            this.groinBarApiService = groinBarApiService;
            this.groinBarService = groinBarService;
            this.groinBarExerciseConfigService = groinBarExerciseConfigService;
            this.groinBarTestHistoryContext = groinBarTestHistoryContext;
            this.storageService = storageService;
            this.usbDeviceService = usbDeviceService;

            // Each subscription here is matched by an Unsubscribe in the finalizer.
            this.eventAggregator.GetEvent<TeamSelectedEvent>().Subscribe(this.TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Subscribe(this.AthleteSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Subscribe(this.AthleteTestPositionSelected_EventHandler);
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Subscribe(this.TestTypeSelected_EventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Subscribe(this.Refresh_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.Logout_EventHandler);
            this.eventAggregator.GetEvent<BaselineEvent>().Subscribe(this.Baseline_EventHandler);
            this.eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Subscribe(this.ChartsSeriesVisibility_EventHandler);
        }

        // Finalizer
        ~GroinBarTestContext()
        {
            // Detaches the same handlers the constructor attached to the four repetition
            // collections.
            this.repLeftAdductionResults.CollectionChanged -= this.CollectionChanged_Handler;
            this.repLeftAdductionResults.CollectionChanged -= this.UpdateAdductionMaxAndAverage;
            this.repLeftAdductionResults.CollectionChanged -= this.RepLeftAdductionResults_CollectionChanged;

            this.repRightAdductionResults.CollectionChanged -= this.CollectionChanged_Handler;
            this.repRightAdductionResults.CollectionChanged -= this.UpdateAdductionMaxAndAverage;
            this.repRightAdductionResults.CollectionChanged -= this.RepRightAdductionResults_CollectionChanged;

            this.repLeftAbductionResults.CollectionChanged -= this.CollectionChanged_Handler;
            this.repLeftAbductionResults.CollectionChanged -= this.UpdateAbductionMaxAndAverage;
            this.repLeftAbductionResults.CollectionChanged -= this.RepLeftAbductionResults_CollectionChanged;

            this.repRightAbductionResults.CollectionChanged -= this.CollectionChanged_Handler;
            this.repRightAbductionResults.CollectionChanged -= this.UpdateAbductionMaxAndAverage;
            this.repRightAbductionResults.CollectionChanged -= this.RepRightAbductionResults_CollectionChanged;

            // Goes through the TestTypes setter, which detaches TestTypesUpdated_Handler from the
            // current list and rebuilds FlattenedTestTypes.
            this.TestTypes = null;
            // With the parameterless constructor nothing was subscribed, so there is nothing to
            // undo.
            if (this.eventAggregator == null)
            {
                return;
            }

            this.eventAggregator.GetEvent<TeamSelectedEvent>().Unsubscribe(this.TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteSelectedEvent>().Unsubscribe(this.AthleteSelected_EventHandler);
            this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Unsubscribe(this.AthleteTestPositionSelected_EventHandler);
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Unsubscribe(this.TestTypeSelected_EventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Unsubscribe(this.Refresh_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.Logout_EventHandler);
            this.eventAggregator.GetEvent<BaselineEvent>().Unsubscribe(this.Baseline_EventHandler);
            this.eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Unsubscribe(this.ChartsSeriesVisibility_EventHandler);
        }

        public IGroinBarExerciseConfigFinder ExerciseConfigFinder
        {
            get => this.exerciseConfigFinder;
            // Only UpdateExerciseConfigFinderAsync assigns it.
            private set => this.SetProperty(ref this.exerciseConfigFinder, value);
        }

        public AppVersion AppVersion
        {
            get => this.appVersion;
            set => this.SetProperty(ref this.appVersion, value);
        }

        public ForceSet AverageAbduction
        {
            // A stored value, set from a loaded summary, takes priority; when it is null the
            // average is computed from both abduction repetition collections on every read.
            get => this.averageAbduction ?? ForceSet.GetAverage(this.RepLeftAbductionResults, this.RepRightAbductionResults);
            private set => this.SetProperty(ref this.averageAbduction, value);
        }

        public ForceSet AverageAdduction
        {
            // Same rule as AverageAbduction, using the adduction repetition collections.
            get => this.averageAdduction ?? ForceSet.GetAverage(this.RepLeftAdductionResults, this.RepRightAdductionResults);
            private set => this.SetProperty(ref this.averageAdduction, value);
        }

        public BarPosition BarPosition
        {
            get => this.barPosition;
            // Changing any of bar, paddle, foot or rotation position, or the ExerciseConfig,
            // recomputes IsDefaultPosition against the current config.
            set => this.SetProperty(ref this.barPosition, value, () => this.UpdateIsDefaultPosition());
        }

        /// <summary>
        /// Computed on each read from IsBarFrameAttached, with null counting as attached; the frame
        /// and test-type setters raise it by name because nothing else notifies it.
        /// </summary>
        public ObservableCollection<BarPosition> BarPositions => BarPosition.GetBarPositions(this.IsBarFrameAttached ?? true);

        public ObservableCollection<TestPositionItem> CustomTestPositions
        {
            get => this.customTestPositions;
            set => this.SetProperty(ref this.customTestPositions, value);
        }

        public ObservableCollection<TestPositionItem> DynoTestPositions
        {
            get => this.dynoTestPositions;
            set => this.SetProperty(ref this.dynoTestPositions, value);
        }

        public FlattenedTestTypeWithPositionItem FlattenedTestType
        {
            get => this.flattenedTestType;

            protected set
            {
                // Raises the position lists and selections, IsDynoTestType and RepThreshold only
                // when the selection really changed; IsDynoTestType and the RepThreshold fallback
                // are derived from the selected type.
                if (this.SetProperty(ref this.flattenedTestType, value))
                {
                    this.RaisePropertyChanged(nameof(this.BarPositions));
                    this.RaisePropertyChanged(nameof(this.BarPosition));

                    this.RaisePropertyChanged(nameof(this.FootPositions));
                    this.RaisePropertyChanged(nameof(this.FootPosition));

                    this.RaisePropertyChanged(nameof(this.PaddlePositions));
                    this.RaisePropertyChanged(nameof(this.PaddlePosition));

                    this.RaisePropertyChanged(nameof(this.RotationPositions));
                    this.RaisePropertyChanged(nameof(this.RotationPosition));

                    this.RaisePropertyChanged(nameof(this.IsDynoTestType));

                    this.RaisePropertyChanged(nameof(this.RepThreshold));
                }
            }
        }

        public ObservableCollection<FlattenedTestTypeWithPositionItem> FlattenedTestTypes
        {
            get => this.flattenedTestTypes;
            private set => this.SetProperty(ref this.flattenedTestTypes, value);
        }

        public ExerciseConfig ExerciseConfig
        {
            get => this.exerciseConfig;
            // Private: set by SetFlattenedTestType and DownloadAthletePositionAsync, and null
            // whenever no test type is selected.
            private set => this.SetProperty(ref this.exerciseConfig, value, () => this.UpdateIsDefaultPosition());
        }

        public FootPositionWithImage FootPosition
        {
            get => this.footPosition;
            set => this.SetProperty(ref this.footPosition, value, () => this.UpdateIsDefaultPosition());
        }

        public ObservableCollection<FootPositionWithImage> FootPositions => FootPositionWithImage.GetFootPositions(this.IsBarFrameAttached ?? true);

        /// <summary>
        /// Fixed set of 50, 100, 200 and 400; Frequency only checks against its minimum and
        /// maximum.
        /// </summary>
        public IReadOnlyCollection<int> AvailableFrequencies { get; } = new List<int>() { 50, 100, 200, 400 }.AsReadOnly();

        public int Frequency
        {
            get => this.frequency;
            set
            {
                // Out-of-range values fall back to the minimum, not to the nearest bound: 1000
                // becomes 50 and so does 10. Values inside the range are kept even if not listed,
                // so 150 is accepted as is.
                var minFrequency = this.AvailableFrequencies.Min();
                if ((value < minFrequency) || (value > this.AvailableFrequencies.Max()))
                {
                    value = minFrequency;
                }

                if (this.frequency != value)
                {
                    if (this.SetProperty(ref this.frequency, value))
                    {
                        // Persists the new value under the frequency setting key only when it
                        // changed, so reading back an unchanged value writes nothing.
                        this.storageService.SetSettings(SettingKeys.GroinBarFrequency, value);
                    }
                }
            }
        }

        public bool HasTestRun
        {
            get => this.hasTestRun;

            set => this.SetProperty(ref this.hasTestRun, value, () =>
            {
                // Test buttons depend on whether a test has run, so every change publishes a
                // can-execute refresh; the null check covers the parameterless constructor.
                this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
            });
        }

        public double? ImpulseThresholdFixed
        {
            // Unset reads as 25, so impulse calculation always has a threshold.
            get => this.impulseThresholdFixed ?? (double?)25D;
            set
            {
                // Accepts 25 to 600 inclusive: 10 or 700 is logged and ignored, leaving the old
                // value, while 100 is stored. Null passes because lifted comparisons with null are
                // false, and reading then yields 25 again.
                if ((value < 25D) || (value > 600))
                {
                    Log.Warning($"Unable to set {nameof(this.ImpulseThresholdFixed)} with value {value} N");
                    return;
                }

                this.SetProperty(ref this.impulseThresholdFixed, value);
            }
        }

        public bool? IsBarFrameAttached
        {
            get => this.isBarFrameAttached;
            // After the value changes, IsBarFrameAttachedChangedHandler refilters test types and
            // refreshes the position lists.
            set => this.SetProperty(ref this.isBarFrameAttached, value, this.IsBarFrameAttachedChangedHandler);
        }

        /// <summary>
        /// False when no test type is selected.
        /// </summary>
        public bool IsDynoTestType => (this.FlattenedTestType?.IsDynoTestType()).GetValueOrDefault();

        public bool IsInitialized
        {
            get => this.isInitialized;
            private set => this.SetProperty(ref this.isInitialized, value);
        }

        public bool IsInnerLeftVisible
        {
            get => this.isInnerLeftVisible;
            set => this.SetProperty(ref this.isInnerLeftVisible, value);
        }

        public bool IsInnerRightVisible
        {
            get => this.isInnerRightVisible;
            set => this.SetProperty(ref this.isInnerRightVisible, value);
        }

        public bool IsMetric
        {
            get => this.isMetric;
            set => this.SetProperty(ref this.isMetric, value);
        }

        public bool IsOuterLeftVisible
        {
            get => this.isOuterLeftVisible;
            set => this.SetProperty(ref this.isOuterLeftVisible, value);
        }

        public bool IsOuterRightVisible
        {
            get => this.isOuterRightVisible;
            set => this.SetProperty(ref this.isOuterRightVisible, value);
        }

        /// <summary>
        /// Read-only view of the guard that DownloadAthletePositionAsync toggles.
        /// </summary>
        public bool IsPositionAllowedToUpdate => this.isPositionAllowedToUpdate;

        public bool IsSelectionEnabled
        {
            get => this.isSelectionEnabled;
            set => this.SetProperty(ref this.isSelectionEnabled, value);
        }

        public bool IsTestRunning
        {
            get => this.isTestRunning;
            set => this.SetProperty(ref this.isTestRunning, value);
        }

        public bool IsTestFinished
        {
            get => this.isTestFinished;
            set => this.SetProperty(ref this.isTestFinished, value);
        }

        public ForceSet LiveMaxAbduction
        {
            get => this.liveMaxAbduction;
            set => this.SetProperty(ref this.liveMaxAbduction, value);
        }

        public ForceSet LiveMaxAdduction
        {
            get => this.liveMaxAdduction;
            set => this.SetProperty(ref this.liveMaxAdduction, value);
        }

        public ForceSet MaxAbduction
        {
            // Order of sources: a stored value from a summary; otherwise, if neither abduction
            // repetition collection has items, the maximum of the samples' OuterForceSet, or
            // ForceSet.Zero when there are no samples either; otherwise the maximum over both
            // repetition collections.
            get => this.maxAbduction ?? (((this.RepLeftAbductionResults?.Any() != true)
       && (this.RepRightAbductionResults?.Any() != true)
       )
                ? (this.RawResultsForFourInputs?.Any() != true) ? ForceSet.Zero : ForceSet.GetMax(
                    this.RawResultsForFourInputs.Select(r => r.OuterForceSet))
                : ForceSet.GetMax(this.RepLeftAbductionResults, this.RepRightAbductionResults));
            private set => this.SetProperty(ref this.maxAbduction, value);
        }

        public ForceSet MaxAdduction
        {
            // Same order as MaxAbduction but over adduction repetitions and the samples'
            // InnerForceSet; only this sample path passes true as a second argument to
            // ForceSet.GetMax.
            get => this.maxAdduction ?? (((this.RepLeftAdductionResults?.Any() != true)
       && (this.RepRightAdductionResults?.Any() != true)
       )
                ? (this.RawResultsForFourInputs?.Any() != true) ? ForceSet.Zero : ForceSet.GetMax(
                    this.RawResultsForFourInputs.Select(r => r.InnerForceSet), true)
                : ForceSet.GetMax(this.RepLeftAdductionResults, this.RepRightAdductionResults));
            private set => this.SetProperty(ref this.maxAdduction, value);
        }

        public string Notes
        {
            get => this.notes;
            set => this.SetProperty(ref this.notes, value);
        }

        public PaddlePosition PaddlePosition
        {
            get => this.paddlePosition;
            set => this.SetProperty(ref this.paddlePosition, value, () => this.UpdateIsDefaultPosition());
        }

        /// <summary>
        /// Computed on each read from IsBarFrameAttached, null counting as attached, like the other
        /// position lists.
        /// </summary>
        public ObservableCollection<PaddlePosition> PaddlePositions => PaddlePosition.GetPaddlePositions(this.IsBarFrameAttached ?? true);

        public RotationPosition RotationPosition
        {
            get => this.rotationPosition;
            set => this.SetProperty(ref this.rotationPosition, value, () => this.UpdateIsDefaultPosition());
        }

        public bool IsDefaultPosition
        {
            get => this.isDefaultPosition;
            private set => this.SetProperty(ref this.isDefaultPosition, value);
        }

        /// <summary>
        /// Null when IsFullListOfRotationPositions is null, so callers must use null-conditional
        /// access, as DownloadAthletePositionAsync does.
        /// </summary>
        public ObservableCollection<RotationPosition> RotationPositions => this.IsFullListOfRotationPositions.HasValue ? RotationPosition.GetRotationPositions(this.IsFullListOfRotationPositions.Value, this.IsBarFrameAttached ?? true) : null;

        public bool? IsFullListOfRotationPositions
        {
            get => this.isFullListOfRotationPositions;
            set
            {
                // Raises the derived rotation list and visibility flag and persists the choice
                // under the property's own name only when it changed.
                if (this.SetProperty(ref this.isFullListOfRotationPositions, value))
                {
                    this.RaisePropertyChanged(nameof(this.RotationPositions));
                    this.RaisePropertyChanged(nameof(this.IsRotationVisible));
                    this.storageService.SetSettings(nameof(this.IsFullListOfRotationPositions), value);
                }
            }
        }

        public bool IsRotationVisible => this.IsFullListOfRotationPositions.HasValue;

        public ObservableCollectionEx<RawForceDataExtended> RawResultsForFourInputs
        {
            get => this.rawResultsForFourInputs;
            set => this.SetProperty(ref this.rawResultsForFourInputs, value);
        }

        public int RepLeftAbductionCount
        {
            get => this.repLeftAbductionCount;
            set => this.SetProperty(ref this.repLeftAbductionCount, value);
        }

        /// <summary>
        /// Counts only repetitions whose IsEnabled is true; the collection and item handlers raise
        /// it when items are added, removed or toggled.
        /// </summary>
        public int RepLeftAbductionIsEnabledCount => this.RepLeftAbductionResults.Count(r => r.IsEnabled);

        public ObservableCollection<Force> RepLeftAbductionResults
        {
            get => this.repLeftAbductionResults;
            set
            {
                // Raises the abduction maximum and average as well, since both getters read this
                // collection; these two raises happen even when the same instance is assigned.
                this.SetProperty(ref this.repLeftAbductionResults, value);
                this.RaisePropertyChanged(nameof(this.MaxAbduction));
                this.RaisePropertyChanged(nameof(this.AverageAbduction));
            }
        }

        public int RepLeftAdductionCount
        {
            get => this.repLeftAdductionCount;
            set => this.SetProperty(ref this.repLeftAdductionCount, value);
        }

        public int RepLeftAdductionIsEnabledCount => this.RepLeftAdductionResults.Count(r => r.IsEnabled);

        public ObservableCollection<Force> RepLeftAdductionResults
        {
            get => this.repLeftAdductionResults;
            set
            {
                // Raises the adduction maximum and average, which read this collection.
                this.SetProperty(ref this.repLeftAdductionResults, value);
                this.RaisePropertyChanged(nameof(this.MaxAdduction));
                this.RaisePropertyChanged(nameof(this.AverageAdduction));
            }
        }

        public int RepRightAbductionCount
        {
            get => this.repRightAbductionCount;
            set => this.SetProperty(ref this.repRightAbductionCount, value);
        }

        public int RepRightAbductionIsEnabledCount => this.RepRightAbductionResults.Count(r => r.IsEnabled);

        public ObservableCollection<Force> RepRightAbductionResults
        {
            get => this.repRightAbductionResults;
            set
            {
                // Raises the abduction maximum and average, which read this collection.
                this.SetProperty(ref this.repRightAbductionResults, value);
                this.RaisePropertyChanged(nameof(this.MaxAbduction));
                this.RaisePropertyChanged(nameof(this.AverageAbduction));
            }
        }

        public int RepRightAdductionCount
        {
            get => this.repRightAdductionCount;
            set => this.SetProperty(ref this.repRightAdductionCount, value);
        }

        public int RepRightAdductionIsEnabledCount => this.RepRightAdductionResults.Count(r => r.IsEnabled);

        public ObservableCollection<Force> RepRightAdductionResults
        {
            get => this.repRightAdductionResults;
            set
            {
                // Raises the adduction maximum and average, which read this collection.
                this.SetProperty(ref this.repRightAdductionResults, value);
                this.RaisePropertyChanged(nameof(this.MaxAdduction));
                this.RaisePropertyChanged(nameof(this.AverageAdduction));
            }
        }

        public int? RepThreshold
        {
            get
            {
                // With no stored value, the first RepThreshold.Collection entry whose TestTypeId
                // equals the selected type's Id, or whose RepThresholdId equals its TestTypeID,
                // supplies RepDetection; no selection or no match gives null.
                if (this.repThreshold == null)
                {
                    return Models.RepThreshold.Collection.FirstOrDefault(r => (r.TestTypeId == (this.FlattenedTestType?.Id))
                                                                       || (r.RepThresholdId == this.FlattenedTestType?.TestTypeID))?.RepDetection;
                }

                return this.repThreshold;
            }

            set
            {
                if (this.SetProperty(ref this.repThreshold, value))
                {
                    // Persists under the property name only when the value changed, which
                    // InitializeAsync relies on when it reloads the setting.
                    this.storageService.SetSettings(nameof(this.RepThreshold), value);
                }
            }
        }

        public DateTimeOffset TestDate
        {
            get => this.testDate;
            set => this.SetProperty(ref this.testDate, value);
        }

        public Guid TestId
        {
            get => this.testId;
            set => this.SetProperty(ref this.testId, value);
        }

        public ObservableCollection<TestTypeWithPositionItem> TestTypes
        {
            get => this.testTypes;
            set
            {
                var old = this.testTypes;
                // Nothing happens when the same instance is assigned; otherwise the
                // CollectionChanged handler moves from the old list to the new one so later Add
                // and Remove calls also rebuild FlattenedTestTypes.
                if (!this.SetProperty(ref this.testTypes, value))
                {
                    return;
                }

                if (old != null)
                {
                    old.CollectionChanged -= this.TestTypesUpdated_Handler;
                }

                if (this.testTypes != null)
                {
                    this.testTypes.CollectionChanged += this.TestTypesUpdated_Handler;
                }

                // Rebuilt for every real replacement, including null, which yields a null
                // flattened list.
                this.UpdateFlattenedTestTypes();
            }
        }

        /// <summary>
        /// Used to configure test with data from historical, cached or Dynamo test results.
        /// </summary>
        public bool IsDataFromApi
        {
            get => this.isDataFromApi;
            set => this.SetProperty(ref this.isDataFromApi, value);
        }

        public virtual async Task InitializeAsync()
        {
            // Each stored setting is applied through its public setter, so a stored frequency
            // outside 50 to 400, such as 0, is replaced by 50 and written back.
            this.Frequency = await this.storageService.RetrieveSettingAsync<int>(SettingKeys.GroinBarFrequency);
            this.RepThreshold = await this.storageService.RetrieveSettingAsync<int?>(nameof(this.RepThreshold));
            // The rotation-list setting is read with true as its second argument, before test
            // types are loaded.
            this.IsFullListOfRotationPositions = await this.storageService.RetrieveSettingAsync<bool?>(nameof(this.IsFullListOfRotationPositions), true);

            // The flag must be set before the load: LoadTestTypesAsync returns immediately while
            // it is false, so team-selection events that arrive earlier do not load test types.
            this.isLoadTestTypes = true;
            await this.LoadTestTypesAsync(false);
            this.IsInitialized = true;
        }

        public async Task<bool> AppVersionCheckAsync()
        {
            // An invalid team region or a null response returns false without touching AppVersion.
            var teamRegion = this.athleteContext.SelectedTeamRegion;
            if (!teamRegion.IsValid)
            {
                return false;
            }

            var appVersion = await this.groinBarApiService.GetLatestVersionAsync(teamRegion);
            if (appVersion == null)
            {
                return false;
            }

            // The running assembly's version is written into the response so the UI can show both.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            appVersion.Version = version.ToString();

            var latestVersion = new Version(appVersion.LatestVersion);
            appVersion.RequiresUpdate = (latestVersion > version);
            this.AppVersion = appVersion;
            return appVersion.RequiresUpdate;
        }

        public virtual void Clear()
        {
            // A fresh id and date make the next recording a new test rather than an overwrite of
            // the last loaded one.
            this.TestId = Guid.NewGuid();
            this.TestDate = DateTimeOffset.Now;

            // Clearing the repetition collections fires their CollectionChanged handlers, so the
            // maxima, averages and enabled counts are re-raised without extra code.
            this.RawResultsForFourInputs.Clear();
            this.RepLeftAdductionResults.Clear();
            this.RepRightAdductionResults.Clear();
            this.RepLeftAbductionResults.Clear();
            this.RepRightAbductionResults.Clear();

            this.RepLeftAdductionCount = 0;
            this.RepRightAdductionCount = 0;
            this.RepLeftAbductionCount = 0;
            this.RepRightAbductionCount = 0;
            this.Notes = null;

            this.LiveMaxAdduction = new ForceSet();
            this.LiveMaxAbduction = new ForceSet();
            // Nulling the stored aggregates lets the getters compute from the now empty
            // collections, so both maxima read as ForceSet.Zero. Selection, positions, HasTestRun
            // and IsTestRunning are not touched.
            this.MaxAdduction = null;
            this.MaxAbduction = null;
            this.AverageAdduction = null;
            this.AverageAbduction = null;
            this.IsSelectionEnabled = true;
            this.IsDataFromApi = false;
        }

        public async Task<bool> DeleteTestTypeIdAsync(Guid? testTypeId)
        {
            // When several items share the id, the last one is chosen.
            var testTypeWithPosition = this.TestTypes?.LastOrDefault(t => t.Id == testTypeId);
            if (!await this.groinBarService.DeleteTestTypeAsync(this.athleteContext.SelectedTeamRegion, testTypeWithPosition))
            {
                Log.Error($"{nameof(this.DeleteTestTypeIdAsync)}: Failed to Delete {testTypeWithPosition.Name} ({testTypeWithPosition.Id})");
                return false;
            }

            // Local removal happens only after the service reports success; it fires
            // TestTypesUpdated_Handler, which rebuilds the flattened list.
            this.TestTypes.Remove(testTypeWithPosition);
            return true;
        }

        // Asynchronously fetches the AthleteTestHistory and all test data, i.e. test id, test force positions (foot, paddle etc) as well as all force results.
        public async Task LoadAthleteTestInformationAsync(TeamRegion? teamRegion = null, Guid? athleteId = null, bool forceDownload = false)
        {
            // Chains history, baseline, summary and force trace loads for the selected athlete,
            // test type and position, checking the cancellation token between steps so a newer
            // call can abandon this one, and always refreshes the test buttons at the end.
            try
            {
                // Cancel previous long-running task, if any.
                this.athleteInformationCts?.Cancel();
                // The token goes to every service call and is checked before each write to shared
                // state.
                this.athleteInformationCts = new CancellationTokenSource();
                var cancellationToken = this.athleteInformationCts.Token;

                // Missing arguments come from the athlete context; no selected athlete gives
                // Guid.Empty.
                teamRegion = teamRegion ?? this.athleteContext.SelectedTeamRegion;
                athleteId = athleteId ?? this.athleteContext.SelectedAthlete?.Id ?? Guid.Empty;

                // Invalid input clears the displayed test; the history request below is still made
                // with the same values.
                if (!teamRegion.Value.IsValid || athleteId == Guid.Empty)
                {
                    this.Clear();
                }

                // History is filtered by the selected test type and position, with Guid.Empty when
                // nothing is selected.
                var testTypeId = this.FlattenedTestType?.Id ?? Guid.Empty;
                var testPositionId = this.FlattenedTestType?.TestPositionId ?? Guid.Empty;

                var testHistories = await this.groinBarService.GetTestHistoryAsync(teamRegion.Value, athleteId.Value, testTypeId, testPositionId, cancellationToken);
                // The first entry returned is the test whose summary and force trace get loaded;
                // an empty or null result clears both this test and the history list.
                var lastTestHistory = testHistories?.FirstOrDefault();
                if (lastTestHistory == null)
                {
                    this.Clear();
                    this.groinBarTestHistoryContext.TestHistories.Clear();
                    return;
                }

                if (testHistories != null)
                {
                    foreach (var groinBarAthleteTestHistory in testHistories)
                    {
                        // For dyno test ids, a right-side reading stored under outer right is
                        // moved to inner right when inner right is zero: inner 0 and outer 310
                        // become inner 310 and outer 0.
                        if (groinBarAthleteTestHistory.TestTypeId.IsDynoTestId() && (groinBarAthleteTestHistory.InnerRightMaxForce == 0d))
                        {
                            groinBarAthleteTestHistory.InnerRightMaxForce = groinBarAthleteTestHistory.OuterRightMaxForce;
                            groinBarAthleteTestHistory.OuterRightMaxForce = 0d;
                        }
                    }
                }

                // Checked before the history list is replaced so a superseded load leaves it
                // untouched.
                cancellationToken.ThrowIfCancellationRequested();

                this.groinBarTestHistoryContext.TestHistories.Clear();
                this.groinBarTestHistoryContext.TestHistories.AddRange(testHistories);
                // The baseline is fetched with the same ids as the history, honouring
                // forceDownload.
                await this.groinBarTestHistoryContext.GetTestBaselineAsync(teamRegion.Value, athleteId.Value, testTypeId, testPositionId, forceDownload);

                // Summary and trace are only loaded while no test is running or finished, so live
                // results are never replaced by stored ones.
                if (!this.IsTestRunning && !this.HasTestRun)
                {
                    var summaryOk = false;
                    cancellationToken.ThrowIfCancellationRequested();
                    var testSummary = await this.groinBarService.GetTestSummaryAsync(teamRegion.Value, athleteId.Value, testTypeId, testPositionId, lastTestHistory.TestId, cancellationToken);
                    if (testSummary != null)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        summaryOk = this.ApplyAthleteSummary(testSummary);
                    }

                    var forceTraceOk = false;
                    cancellationToken.ThrowIfCancellationRequested();
                    var forceTrace = await this.groinBarApiService.GetForceTraceAsync(teamRegion.Value, athleteId.Value, lastTestHistory.TestId, cancellationToken);
                    if (forceTrace != null)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        forceTraceOk = this.ApplyAthleteTestForceTrace(forceTrace);
                    }

                    // Outcomes: both failed clears everything; only the summary failed drops the
                    // stored aggregates but keeps the trace; only the trace failed empties the
                    // samples but keeps the summary figures.
                    if (!summaryOk && !forceTraceOk)
                    {
                        this.Clear();
                        return;
                    }

                    if (!summaryOk)
                    {
                        this.ClearSummary();
                        return;
                    }

                    if (!forceTraceOk)
                    {
                        this.ClearForceTrace();
                        return;
                    }
                }
                else
                {
                    Log.Warning($"{nameof(this.LoadAthleteTestInformationAsync)}: Skipped loading test summary and force trace, because test is currently running.");
                }
            }
            catch (TaskCanceledException taskCanceledException)
            {
                Log.Information(taskCanceledException, "{LoadAthleteTestInformationAsync} Cancelled:", nameof(this.LoadAthleteTestInformationAsync));
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, "{LoadAthleteTestInformationAsync} Cancelled:", nameof(this.LoadAthleteTestInformationAsync));
            }
            finally
            {
                // Runs on every exit path, including the early returns and cancellation.
                this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
            }
        }

        public async Task LoadTestTypesAsync(bool forceDownload = false)
        {
            try
            {
                // Closed until InitializeAsync sets the flag.
                if (!this.isLoadTestTypes)
                {
                    return;
                }

                // False here and true in the finally block bracket the reload for listeners.
                this.eventAggregator.GetEvent<TestTypeRefreshEvent>().Publish(false);

                // The selected ids are captured before the list is cleared, because clearing
                // rebuilds FlattenedTestTypes and the current selection object may not be in the
                // new list.
                var selectedTestTypeId = this.FlattenedTestType?.Id ?? Guid.Empty;
                var selectedTestPositionId = this.FlattenedTestType?.TestPositionId ?? Guid.Empty;

                // The list is emptied before the region check, so an invalid region leaves an
                // empty test-type list.
                if (this.TestTypes?.Any() == true)
                {
                    this.TestTypes.Clear();
                }

                var teamRegion = this.athleteContext.SelectedTeamRegion;
                if (!teamRegion.IsValid)
                {
                    Log.Warning($"{nameof(this.LoadTestTypesAsync)} : SelectedTeamId is empty");
                    return;
                }

                // forceDownload chooses a fresh download over the cached copy.
                var testTypes = forceDownload
                    ? await this.groinBarService.DownloadTestTypesAsync(this.athleteContext.SelectedTeamRegion)
                    : await this.groinBarService.RetrieveTestTypesFromCache(this.athleteContext.SelectedTeamRegion);

                if (testTypes?.Any() == true)
                {
                    try
                    {
                        this.TestTypes?.Clear();
                        // Sorted by name after FixupTestTypes; assigning through the setter hooks
                        // its handler and rebuilds the flattened list before the old selection is
                        // looked up again by id.
                        this.TestTypes = new ObservableCollection<TestTypeWithPositionItem>(
                            testTypes.FixupTestTypes().OrderBy(x => x.Name));
                        // Reselection happens only when both ids were set; otherwise the previous
                        // FlattenedTestType is left as it was.
                        if (selectedTestTypeId != Guid.Empty && selectedTestPositionId != Guid.Empty)
                        {
                            this.SetFlattenedTestType(selectedTestTypeId, selectedTestPositionId);
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(ex2, $"{nameof(this.LoadTestTypesAsync)} Error");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(this.LoadTestTypesAsync)} Error:");
            }
            finally
            {
                this.eventAggregator.GetEvent<TestTypeRefreshEvent>().Publish(true);
            }
        }

        public void SetFlattenedTestType(Guid selectedTestTypeId, Guid selectedTestPositionId)
        {
            // Both ids are required; a matching item must also exist in FlattenedTestTypes,
            // otherwise the selection becomes null.
            if ((selectedTestTypeId == Guid.Empty) || (selectedTestPositionId == Guid.Empty))
            {
                this.FlattenedTestType = null;
            }
            else
            {
                this.FlattenedTestType = this.FlattenedTestTypes?.FirstOrDefault(t => (t.Id == selectedTestTypeId) && (t.TestPositionId == selectedTestPositionId));
            }

            // With no selection there is no config, and IsDefaultPosition is recomputed to false
            // through the setter callback.
            if (this.FlattenedTestType is null)
            {
                this.ExerciseConfig = null;
            }
            else
            {
                // EnsureExerciseConfigs receives the current finder, and the first config it
                // returns becomes the active one.
                var exerciseConfigs = this.flattenedTestType.EnsureExerciseConfigs(this.ExerciseConfigFinder);
                this.ExerciseConfig = exerciseConfigs?.FirstOrDefault();
            }

            // This class is itself a subscriber, so publishing also runs
            // TestTypeSelected_EventHandler, which downloads the athlete position and reloads test
            // information.
            this.eventAggregator.GetEvent<TestTypeSelectedEvent>().Publish(this.FlattenedTestType?.ToString());
        }

        public void SetFlattenedTestType(FlattenedTestTypeWithPositionItem flattenedTestType)
        {
            // A null argument maps both ids to Guid.Empty, which clears the selection.
            this.SetFlattenedTestType(flattenedTestType?.Id ?? Guid.Empty, flattenedTestType?.TestPositionId ?? Guid.Empty);
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            // Public wrapper around RaisePropertyChanged for outside callers.
            this.RaisePropertyChanged(propertyName);
        }

        public async Task<bool> UploadData()
        {
            // Requires a selected athlete and test type; the uploader gets both summary and force
            // trace together with the history context's use-next-test-as-baseline flag.
            var teamId = this.athleteContext.SelectedTeamId;
            var athleteId = this.athleteContext.SelectedAthlete.Id;
            var summary = this.GenerateAthleteTestSummary(athleteId);
            // Can be null when there are no samples or no valid test type, and is queued as is.
            var forceTrace = this.GenerateAthleteTestForceTrace(athleteId);
            return await this.dataUploaderService.QueueAsync(
                forceTrace,
                summary,
                this.groinBarTestHistoryContext.UseNextTestAsBaseline,
                teamId,
                athleteId,
                this.TestId,
                this.FlattenedTestType.TestPositionId);
        }

        public void UpdateFlattenedTestTypes()
        {
            try
            {
                // True only when the frame is explicitly detached; in that case only dyno test
                // types are offered, while null keeps the full list.
                var notRotation = !this.isBarFrameAttached ?? false;
                // Flattening uses ExerciseConfigFinder, so a null finder at this point affects
                // which items are produced.
                IReadOnlyCollection<FlattenedTestTypeWithPositionItem> returnTestTypes = this.TestTypes?.FlattenTestTypeWithPosition(this.ExerciseConfigFinder, true);
                if (notRotation)
                {
                    returnTestTypes = returnTestTypes?.Where(t => (t != null) && t.IsDynoTestType()).ToList().AsReadOnly();
                }

                // An empty result is stored as null rather than as an empty collection.
                if ((returnTestTypes != null) && returnTestTypes.Any())
                {
                    this.FlattenedTestTypes = new ObservableCollection<FlattenedTestTypeWithPositionItem>(returnTestTypes);
                }
                else
                {
                    this.FlattenedTestTypes = default;
                }
            }
            catch (Exception ex)
            {
                // Any failure while flattening leaves no test types to choose from, rather than a
                // partial list.
                Log.Error(ex, "Setting FlattenedTestTypes Error");
                this.FlattenedTestTypes = null;
            }
        }

        /// <summary>
        /// Generates a new <see cref="GroinBarDevicePosition"/> value, based on the currently selected <see cref="BarPosition"/>, <see cref="PaddlePosition"/>, <see cref="FootPosition"/> and optionally, <see cref="RotationPosition"/> value.
        /// </summary>
        /// <param name="requiresNonPositionItems">If <c>false</c> the <see cref="GroinBarDevicePosition"/> will be generated without requiring a selected test type, team and athlete.
        /// If <c>true</c> <c>null</c> is returned if any of these is not selected.</param>
        /// <returns>A new <see cref="GroinBarDevicePosition"/> value, or <c>null</c> (see <paramref name="requiresNonPositionItems"/>).</returns>
        public GroinBarDevicePosition GenerateDevicePosition(bool requiresNonPositionItems)
        {
            // Bar, paddle and foot must be set; a missing rotation becomes the not-applicable
            // rotation.
            if (this.FootPosition is null || this.PaddlePosition is null || this.BarPosition is null)
            {
                return null;
            }

            // In the strict mode the selected test type, team and athlete are also required.
            if (requiresNonPositionItems)
            {
                if (this.FlattenedTestType is null || (this.athleteContext?.SelectedTeam is null || this.athleteContext?.SelectedAthlete is null))
                {
                    return null;
                }
            }

            // In the non-strict mode missing athlete and test ids become Guid.Empty.
            return new GroinBarDevicePosition(
                this.athleteContext?.SelectedAthlete?.Id ?? Guid.Empty,
                this.FlattenedTestType?.Id ?? Guid.Empty,
                this.FlattenedTestType?.TestPositionId ?? Guid.Empty,
                this.BarPosition,
                this.PaddlePosition,
                this.FootPosition,
                this.RotationPosition ?? RotationPosition.NARotationPosition)
            {
                IsDefault = this.IsDefaultPosition
            };
        }

        public string GenerateDevicePositionString()
        {
            // Non-strict, so the display string works before a team, athlete or test type is
            // chosen; an incomplete position gives an empty string.
            var devicePosition = this.GenerateDevicePosition(false);
            return devicePosition?.ToInfoString(this.IsRotationVisible, true, this.ExerciseConfig) ?? string.Empty;
        }

        internal GroinBarAthleteTestForceTrace GenerateAthleteTestForceTrace(Guid? athleteId = null, bool ignoreError = false)
        {
            // Unless ignoreError is set, a trace needs a test type with a non-empty id, a
            // non-empty TestId and at least one sample; otherwise a warning is logged and null
            // returned.
            if (!ignoreError)
            {
                if ((this.FlattenedTestType is null) || (this.FlattenedTestType.Id == Guid.Empty) || (this.TestId == Guid.Empty) || (this.RawResultsForFourInputs is null) || (!this.RawResultsForFourInputs.Any()))
                {
                    Log.Warning("Unable to GenerateAthleteTestForceTrace");
                    return null;
                }
            }

            // The device name comes from the selected USB device, with a fixed literal name when
            // none is selected.
            var deviceProperties = this.usbDeviceService?.SelectedDevice;

            var forceTrace = new GroinBarAthleteTestForceTrace()
            {
                TestTypeId = this.FlattenedTestType?.Id ?? Guid.Empty,
                TestId = this.TestId,
                TestPositionId = this.FlattenedTestType?.TestPositionId ?? Guid.Empty,
                Forces = this.RawResultsForFourInputs?.ToArray(),
                Notes = this.Notes,
                TestDateUTC = this.TestDate.UtcDateTime,
                Device = deviceProperties?.SelectDeviceFriendlyName ?? "ForceFrame",
                AthleteId = athleteId ?? Guid.Empty
            };

            return forceTrace;
        }

        internal GroinBarAthleteTestSummary GenerateAthleteTestSummary(Guid? athleteId = null)
        {
            // When a direction has no repetitions the live maximum recorded during the test is
            // used; otherwise the maximum over the repetitions.
            var testMaxAdduction = this.RepLeftAdductionResults?.Any() != true && this.RepRightAdductionResults?.Any() != true ? this.LiveMaxAdduction : this.MaxAdduction;
            var testMaxAbduction = this.RepLeftAbductionResults?.Any() != true && this.RepRightAbductionResults?.Any() != true ? this.LiveMaxAbduction : this.MaxAbduction;
            var testAvgAdduction = this.AverageAdduction;
            var testAvgAbduction = this.AverageAbduction;

            // Each of the four channels is integrated separately with the fixed threshold and the
            // current Frequency; with no sample collection the impulse is 0.
            var innerLeftImpulse = this.RawResultsForFourInputs?.Select(f => f.InnerLeftForce).CalculateImpulse((double)this.ImpulseThresholdFixed, isFixedThreshold: true, frequency: this.Frequency) ?? 0;
            var innerRightImpulse = this.RawResultsForFourInputs?.Select(f => f.InnerRightForce).CalculateImpulse((double)this.ImpulseThresholdFixed, isFixedThreshold: true, frequency: this.Frequency) ?? 0;
            var outerLeftImpulse = this.RawResultsForFourInputs?.Select(f => f.OuterLeftForce).CalculateImpulse((double)this.ImpulseThresholdFixed, isFixedThreshold: true, frequency: this.Frequency) ?? 0;
            var outerRightImpulse = this.RawResultsForFourInputs?.Select(f => f.OuterRightForce).CalculateImpulse((double)this.ImpulseThresholdFixed, isFixedThreshold: true, frequency: this.Frequency) ?? 0;

            var countLeftAdd = this.RepLeftAdductionIsEnabledCount;
            var countRightAdd = this.RepRightAdductionIsEnabledCount;
            var countLeftAbd = this.RepLeftAbductionIsEnabledCount;
            var countRightAbd = this.RepRightAbductionIsEnabledCount;

            // A live maximum equal to ForceSet.Zero gives way to MaxAdduction when that differs,
            // which covers stored summary values and maxima taken from raw samples.
            if ((testMaxAdduction == ForceSet.Zero) && (testMaxAdduction != this.MaxAdduction))
            {
                testMaxAdduction = this.MaxAdduction;
            }

            if ((testMaxAbduction == ForceSet.Zero) && (testMaxAbduction != this.MaxAbduction))
            {
                testMaxAbduction = this.MaxAbduction;
            }

            // Enabled repetitions are counted first; a zero count falls back to the stored count,
            // so with no local repetitions and a loaded count of 3 the summary reports 3.
            if ((countLeftAdd == 0) && (countLeftAdd != this.RepLeftAdductionCount))
            {
                countLeftAdd = this.RepLeftAdductionCount;
            }

            if ((countRightAdd == 0) && (countRightAdd != this.RepRightAdductionCount))
            {
                countRightAdd = this.RepRightAdductionCount;
            }

            if ((countLeftAbd == 0) && (countLeftAbd != this.RepLeftAbductionCount))
            {
                countLeftAbd = this.RepLeftAbductionCount;
            }

            if ((countRightAbd == 0) && (countRightAbd != this.RepRightAbductionCount))
            {
                countRightAbd = this.RepRightAbductionCount;
            }

            var deviceProperties = this.usbDeviceService?.SelectedDevice;
            // Every force value passes through ZeroIfInvalid; a missing average or maximum set
            // passes null into it.
            var dto = new GroinBarAthleteTestSummary()
            {
                TestId = this.TestId,
                TestTypeId = this.FlattenedTestType?.Id ?? Guid.Empty,
                TestPositionId = this.FlattenedTestType?.TestPositionId ?? Guid.Empty,
                Notes = this.Notes,
                Device = deviceProperties?.SelectDeviceFriendlyName ?? "ForceFrame",
                TestDateUTC = this.TestDate.UtcDateTime,
                AddedUTC = DateTime.UtcNow,
                AthleteId = athleteId ?? Guid.Empty,
                InnerLeftAvgForce = (testAvgAdduction?.Left).ZeroIfInvalid(),
                InnerLeftMaxForce = (testMaxAdduction?.Left).ZeroIfInvalid(),
                InnerLeftImpulse = innerLeftImpulse.ZeroIfInvalid(),
                InnerRightAvgForce = (testAvgAdduction?.Right).ZeroIfInvalid(),
                InnerRightMaxForce = (testMaxAdduction?.Right).ZeroIfInvalid(),
                InnerRightImpulse = innerRightImpulse.ZeroIfInvalid(),
                OuterLeftAvgForce = (testAvgAbduction?.Left).ZeroIfInvalid(),
                OuterLeftMaxForce = (testMaxAbduction?.Left).ZeroIfInvalid(),
                OuterLeftImpulse = outerLeftImpulse.ZeroIfInvalid(),
                OuterRightAvgForce = (testAvgAbduction?.Right).ZeroIfInvalid(),
                OuterRightMaxForce = (testMaxAbduction?.Right).ZeroIfInvalid(),
                OuterRightImpulse = outerRightImpulse.ZeroIfInvalid(),
                InnerLeftRepetitions = countLeftAdd,
                InnerRightRepetitions = countRightAdd,
                OuterLeftRepetitions = countLeftAbd,
                OuterRightRepetitions = countRightAbd
            };
            return dto;
        }

        protected virtual void IsBarFrameAttachedChangedHandler()
        {
            // TestTypes is re-raised and the flattened list rebuilt because the frame state
            // decides whether only dyno types are offered.
            this.RaisePropertyChanged(nameof(this.TestTypes));
            this.UpdateFlattenedTestTypes();

            // The lists themselves depend on the frame state, and nothing else notifies them.
            this.RaisePropertyChanged(nameof(this.BarPositions));
            this.RaisePropertyChanged(nameof(this.FootPositions));
            this.RaisePropertyChanged(nameof(this.PaddlePositions));
            this.RaisePropertyChanged(nameof(this.RotationPositions));

            // Reset AthletePosition, because they are incorrectly configured
            if (!this.isBarFrameAttached ?? false)
            {
                // An explicit detach resets every position to not-applicable, including rotation;
                // null or true keeps the current positions.
                this.ResetAthletePosition(false);
            }
        }

        protected async Task UpdateExerciseConfigFinderAsync(bool forceDownload)
        {
            // Only replaces the finder; callers follow it with LoadTestTypesAsync so the flattened
            // list is rebuilt with the new finder.
            this.ExerciseConfigFinder = await this.groinBarExerciseConfigService.GetExerciseConfigFinder(
                this.athleteContext.SelectedTeamRegion, forceDownload);
        }

        private bool ApplyAthleteSummary(GroinBarAthleteTestSummary testSummary)
        {
            if (testSummary == null)
            {
                Log.Debug($"{nameof(this.ApplyAthleteSummary)}: {nameof(testSummary)} argument is null.");
                return false;
            }

            // Stored results are refused while a test is running or after one has run, so live
            // results are not overwritten.
            if (this.IsTestRunning || this.HasTestRun)
            {
                Log.Warning($"{nameof(this.ApplyAthleteSummary)} Warning: Unable to apply Athlete Summary when the test is currently running.");
                return false;
            }

            try
            {
                this.TestId = testSummary.TestId;
                this.Notes = testSummary.Notes;
                // The kind is forced to Utc so ToLocalTime always converts, whatever kind the
                // deserialized value carried; the cast then adds the local offset.
                this.TestDate = (DateTimeOffset)DateTime.SpecifyKind(
                    testSummary.TestDateUTC,
                    DateTimeKind.Utc).ToLocalTime();

                // Dyno tests report only adduction: right max is the larger of inner and outer
                // right (inner 0 and outer 280 gives 280), averages and repetition counts take the
                // larger of inner and outer per side, and abduction is zero.
                if (testSummary.TestTypeId.IsDynoTestId())
                {
                    // Rolling as a Dyno - Transfer values to the correct properties
                    this.MaxAdduction = new ForceSet(leftForce: testSummary.InnerLeftMaxForce, rightForce: Math.Max(testSummary.InnerRightMaxForce, testSummary.OuterRightMaxForce), date: this.TestDate);
                    this.MaxAbduction = ForceSet.Zero;

                    this.AverageAdduction = new ForceSet(leftForce: Math.Max(testSummary.InnerLeftAvgForce, testSummary.OuterLeftAvgForce), rightForce: Math.Max(testSummary.InnerRightAvgForce, testSummary.OuterRightAvgForce), date: this.TestDate);
                    this.AverageAbduction = ForceSet.Zero;

                    this.RepLeftAdductionCount = Math.Max(testSummary.InnerLeftRepetitions, testSummary.OuterLeftRepetitions);
                    this.RepRightAdductionCount = Math.Max(testSummary.InnerRightRepetitions, testSummary.OuterRightRepetitions);
                    this.RepLeftAbductionCount = 0;
                    this.RepRightAbductionCount = 0;
                }
                else
                {
                    // Other tests map inner values to adduction and outer values to abduction one
                    // to one; these stored values shadow the computed getters until cleared.
                    this.MaxAdduction = new ForceSet(leftForce: testSummary.InnerLeftMaxForce, rightForce: testSummary.InnerRightMaxForce, date: this.TestDate);
                    this.MaxAbduction = new ForceSet(leftForce: testSummary.OuterLeftMaxForce, rightForce: testSummary.OuterRightMaxForce, date: this.TestDate);

                    this.AverageAdduction = new ForceSet(leftForce: testSummary.InnerLeftAvgForce, rightForce: testSummary.InnerRightAvgForce, date: this.TestDate);
                    this.AverageAbduction = new ForceSet(leftForce: testSummary.OuterLeftAvgForce, rightForce: testSummary.OuterRightAvgForce, date: this.TestDate);

                    this.RepLeftAdductionCount = testSummary.InnerLeftRepetitions;
                    this.RepRightAdductionCount = testSummary.InnerRightRepetitions;
                    this.RepLeftAbductionCount = testSummary.OuterLeftRepetitions;
                    this.RepRightAbductionCount = testSummary.OuterRightRepetitions;
                }
            }
            catch (Exception ex)
            {
                // Any exception while applying is logged and reported as failure, which lets the
                // caller decide which part to clear.
                Log.Error(ex, $"Unable to complete {nameof(this.ApplyAthleteSummary)} with parameter {testSummary}");
                return false;
            }

            return true;
        }

        private void ClearSummary()
        {
            this.RepLeftAdductionCount = 0;
            this.RepRightAdductionCount = 0;
            this.RepLeftAbductionCount = 0;
            this.RepRightAbductionCount = 0;
            // Nulling the stored aggregates makes the getters compute again, so after a trace-only
            // load the maxima come from the loaded samples.
            this.MaxAdduction = null;
            this.MaxAbduction = null;
            this.AverageAdduction = null;
            this.AverageAbduction = null;
        }

        private bool ApplyAthleteTestForceTrace(GroinBarAthleteTestForceTrace forceTrace)
        {
            if (forceTrace == null)
            {
                Log.Debug($"{nameof(this.ApplyAthleteTestForceTrace)}: {nameof(forceTrace)} argument is null.");
                return false;
            }

            // A device string that fails the check is only logged; the trace is still applied.
            if (!forceTrace.Device.IsForceFrameDeviceString())
            {
                Log.Debug($"{nameof(this.ApplyAthleteTestForceTrace)}: {nameof(forceTrace)} device '{forceTrace.Device}' is not a ForceFrame - displaying anyway.");
            }

            if (this.IsTestRunning || this.HasTestRun)
            {
                Log.Warning($"{nameof(this.ApplyAthleteTestForceTrace)} Warning: Unable to apply Athlete Summary when the test is currently running.");
                return false;
            }

            // Id, date and notes are overwritten just as ApplyAthleteSummary does, so both carry
            // the same values when they come from the same test.
            this.TestId = forceTrace.TestId;
            this.TestDate = (DateTimeOffset)DateTime.SpecifyKind(
                forceTrace.TestDateUTC,
                DateTimeKind.Utc).ToLocalTime();
            this.Notes = forceTrace.Notes;

            // Marks the samples as loaded rather than recorded before they are replaced.
            this.IsDataFromApi = true;
            this.RawResultsForFourInputs?.Clear();
            this.RawResultsForFourInputs?.AddRange(forceTrace.Forces);

            return true;
        }

        private void ClearForceTrace()
        {
            // Only the samples and the loaded-data flag are reset; summary figures remain.
            this.RawResultsForFourInputs?.Clear();

            this.IsDataFromApi = false;
        }

        private async void AthleteSelected_EventHandler(string athleteName = null)
        {
            try
            {
                // Changing athlete during or after a test is refused and logged.
                if (this.IsTestRunning || this.HasTestRun)
                {
                    Log.Error($"{nameof(this.AthleteSelected_EventHandler)} Erorr: Test is currently running, so it is impossible to select new Athlete");
                    return;
                }

                // The position download needs a selected test type and athlete; the information
                // load runs in any case and decides on its own what to clear.
                if ((this.FlattenedTestType != null) && (this.athleteContext.SelectedAthlete != null))
                {
                    await this.DownloadAthletePositionAsync();
                }

                await this.LoadAthleteTestInformationAsync();
            }
            catch (TaskCanceledException taskCanceledException)
            {
                Log.Information(
                    taskCanceledException,
                    "{AthleteSelected_EventHandler} Cancelled:",
                    nameof(this.AthleteSelected_EventHandler));
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(
                    operationCanceledException,
                    "{AthleteSelected_EventHandler} Cancelled:",
                    nameof(this.AthleteSelected_EventHandler));
            }
        }

        private async void AthleteTestPositionSelected_EventHandler(string obj)
        {
            // Ignored while DownloadAthletePositionAsync is writing positions, so downloaded
            // values are not immediately uploaded back.
            if (!this.isPositionAllowedToUpdate)
            {
                return;
            }

            // Strict mode: nothing is uploaded until position, test type, team and athlete are all
            // selected.
            var devicePosition = this.GenerateDevicePosition(true);
            if (devicePosition == null)
            {
                return;
            }

            await this.groinBarService.UploadAthleteTestPosition(
                this.athleteContext.SelectedTeamRegion,
                this.athleteContext.SelectedAthlete.Id,
                devicePosition);
        }

        private async void Baseline_EventHandler(BaselineEventArgs arg)
        {
            var teamRegion = this.athleteContext.SelectedTeamRegion;
            var athleteId = this.athleteContext.SelectedAthlete?.Id ?? Guid.Empty;
            var testTypeId = this.FlattenedTestType?.Id ?? Guid.Empty;
            var testPositionId = this.FlattenedTestType?.TestPositionId ?? Guid.Empty;
            // Team region, athlete, test type and test position must all be set before a baseline
            // is stored.
            if (!teamRegion.IsValid || (athleteId == Guid.Empty) || (testTypeId == Guid.Empty) || (testPositionId == Guid.Empty))
            {
                Log.Warning($"{nameof(this.Baseline_EventHandler)} Error: Parameters are empty.");
                Log.Warning($"Team Id [{teamRegion.TeamId}], Athlete Id [{athleteId}], Test Type [{testTypeId}], Test Position [{testPositionId}]");
                return;
            }

            // Only the sides present in the event are updated; the other side keeps its earlier
            // values, and both are sent below.
            if (arg.Inner != null)
            {
                this.groinBarTestHistoryContext.BaselineAdduction.Left = arg.Inner.Left;
                this.groinBarTestHistoryContext.BaselineAdduction.Right = arg.Inner.Right;
            }

            if (arg.Outer != null)
            {
                this.groinBarTestHistoryContext.BaselineAbduction.Left = arg.Outer.Left;
                this.groinBarTestHistoryContext.BaselineAbduction.Right = arg.Outer.Right;
            }

            // The history context is notified before the service call, so the display changes even
            // while the save is still pending.
            this.groinBarTestHistoryContext.NotifyFeatured();
            this.groinBarTestHistoryContext.NotifyBaseline();

            await this.groinBarService.AddTestBaselineAsync(teamRegion, new AthleteTestBaseline()
            {
                AddedDateUTC = DateTime.UtcNow,
                AthleteId = athleteId,
                InnerLeftForce = this.groinBarTestHistoryContext.BaselineAdduction.Left,
                InnerRightForce = this.groinBarTestHistoryContext.BaselineAdduction.Right,
                OuterLeftForce = this.groinBarTestHistoryContext.BaselineAbduction.Left,
                OuterRightForce = this.groinBarTestHistoryContext.BaselineAbduction.Right,
                TestTypeId = testTypeId,
                TestPositionId = testPositionId
            });
        }

        private void CollectionChanged_Handler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added repetitions get an IsEnabled listener so toggling one refreshes the
            // aggregates; removed ones lose it.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ((Force)item).PropertyChanged += this.UpdateMaxAndAverage;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    ((Force)item).PropertyChanged -= this.UpdateMaxAndAverage;
                }
            }
        }

        private async void Refresh_EventHandler()
        {
            // Order matters: the new finder must exist before test types are flattened, and test
            // types before test information is loaded for the selected type.
            await this.UpdateExerciseConfigFinderAsync(true);
            await this.LoadTestTypesAsync(true);
            await this.LoadAthleteTestInformationAsync(forceDownload: true);
        }

        private void Logout_EventHandler()
        {
            // Clears results, deselects the test type, which also publishes TestTypeSelectedEvent,
            // and then drops the test-type list.
            this.Clear();
            this.SetFlattenedTestType(null);

            this.TestTypes?.Clear();
            this.TestTypes = null;
        }

        private async void TestTypeSelected_EventHandler(string obj)
        {
            try
            {
                // Same chain as athlete selection but without the running-test check;
                // LoadAthleteTestInformationAsync still skips summary and trace while a test runs.
                if ((this.FlattenedTestType != null) && (this.athleteContext.SelectedAthlete != null))
                {
                    await this.DownloadAthletePositionAsync();
                }

                await this.LoadAthleteTestInformationAsync();
            }
            catch (TaskCanceledException taskCanceledException)
            {
                Log.Information(
                    taskCanceledException,
                    "{TestTypeSelected_EventHandler} Cancelled:",
                    nameof(this.TestTypeSelected_EventHandler));
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(
                    operationCanceledException,
                    "{TestTypeSelected_EventHandler} Cancelled:",
                    nameof(this.TestTypeSelected_EventHandler));
            }
        }

        private void TestTypesUpdated_Handler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change in the test-type list, including Clear and Remove, rebuilds the flattened
            // list.
            this.UpdateFlattenedTestTypes();
        }

        private void ChartsSeriesVisibility_EventHandler(ChartsSeriesVisibilityEventArgument arg)
        {
            if (arg == null)
            {
                return;
            }

            // For each channel an explicit value wins over a toggle request, and channels are
            // handled independently: a null value with toggle set flips that series only.
            if (arg.IsInnerLeftVisible != null)
            {
                this.IsInnerLeftVisible = arg.IsInnerLeftVisible.Value;
            }
            else if (arg.ToggleInnerLeftVisibility)
            {
                this.IsInnerLeftVisible = !this.IsInnerLeftVisible;
            }

            if (arg.IsInnerRightVisible != null)
            {
                this.IsInnerRightVisible = arg.IsInnerRightVisible.Value;
            }
            else if (arg.ToggleInnerRightVisibility)
            {
                this.IsInnerRightVisible = !this.IsInnerRightVisible;
            }

            if (arg.IsOuterLeftVisible != null)
            {
                this.IsOuterLeftVisible = arg.IsOuterLeftVisible.Value;
            }
            else if (arg.ToggleOuterLeftVisibility)
            {
                this.IsOuterLeftVisible = !this.IsOuterLeftVisible;
            }

            if (arg.IsOuterRightVisible != null)
            {
                this.IsOuterRightVisible = arg.IsOuterRightVisible.Value;
            }
            else if (arg.ToggleOuterRightVisibility)
            {
                this.IsOuterRightVisible = !this.IsOuterRightVisible;
            }
        }

        private void UpdateAbductionMaxAndAverage(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes can alter maximum, average and enabled counts, and none of these
            // getters notify on their own.
            this.RaisePropertyChanged(nameof(this.MaxAbduction));
            this.RaisePropertyChanged(nameof(this.AverageAbduction));
            this.RaisePropertyChanged(nameof(this.RepLeftAbductionIsEnabledCount));
            this.RaisePropertyChanged(nameof(this.RepRightAbductionIsEnabledCount));
        }

        private void UpdateAdductionMaxAndAverage(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.MaxAdduction));
            this.RaisePropertyChanged(nameof(this.AverageAdduction));
            this.RaisePropertyChanged(nameof(this.RepLeftAdductionIsEnabledCount));
            this.RaisePropertyChanged(nameof(this.RepRightAdductionIsEnabledCount));
        }

        private void ResetAthletePosition(bool useDefault)
        {
            // Bar, paddle and foot always go to not-applicable; useDefault only chooses the
            // default rotation instead of the not-applicable one.
            this.BarPosition = BarPosition.NABarPosition;
            this.PaddlePosition = PaddlePosition.NAPaddlePosition;
            this.FootPosition = FootPositionWithImage.NAFootPosition;
            this.RotationPosition = useDefault ? RotationPosition.DefaultRotationPosition : RotationPosition.NARotationPosition;
        }

        private void UpdateIsDefaultPosition()
        {
            // False when there is no exercise config.
            this.IsDefaultPosition = this.ExerciseConfig?.IsDefaultPosition(this.BarPosition, this.RotationPosition, this.PaddlePosition, this.FootPosition) ?? false;
        }

        private async Task DownloadAthletePositionAsync()
        {
            // Needs a valid team region, a selected athlete and a test type with both ids;
            // otherwise it logs and returns.
            if (!this.athleteContext.SelectedTeamRegion.IsValid || this.athleteContext.SelectedAthlete == null || this.FlattenedTestType == null || this.FlattenedTestType.Id == Guid.Empty || this.FlattenedTestType.TestPositionId == Guid.Empty)
            {
                Log.Warning("DownloadAthletePositionAsync: Empty parameters.");
                return;
            }

            try
            {
                var position = await this.groinBarService.DownloadAthleteTestPositionAsync(
                    this.athleteContext.SelectedTeamRegion,
                    this.athleteContext.SelectedAthlete.Id,
                    this.FlattenedTestType.Id,
                    this.FlattenedTestType.TestPositionId);

                // Cleared after the download so the position writes below do not trigger uploads
                // through AthleteTestPositionSelected_EventHandler.
                this.isPositionAllowedToUpdate = false;

                if (position == null && this.FlattenedTestType != null)
                {
                    // With no saved position, a config for the current type and position is looked
                    // up when the active one is missing or belongs to another type or position,
                    // and its default ids build a position marked default.
                    if (this.ExerciseConfig == null || (this.ExerciseConfig.TestTypeId != this.FlattenedTestType.Id) || (this.ExerciseConfig.TestPositionId != this.FlattenedTestType.TestPositionId))
                    {
                        this.ExerciseConfig = this.ExerciseConfigFinder?.FindExerciseConfigs(this.FlattenedTestType.Id, this.FlattenedTestType.TestPositionId).FirstOrDefault();
                    }

                    if (this.ExerciseConfig != null)
                    {
                        position = new GroinBarDevicePosition(
                            this.athleteContext.SelectedAthlete.Id,
                            this.FlattenedTestType.Id,
                            this.FlattenedTestType.TestPositionId,
                            this.ExerciseConfig.BarHeightDefaultId,
                            this.ExerciseConfig.PaddlePositionDefaultId,
                            this.ExerciseConfig.FootPositionDefaultId,
                            this.ExerciseConfig.BarRotationDefaultId)
                        {
                            IsDefault = true
                        };
                    }
                }

                if (position != null)
                {
                    // Each part is matched by id against the current list so the selection is the
                    // object the list holds, falling back to the downloaded object, or to
                    // not-applicable when the part is missing.
                    this.BarPosition = (position.BarPosition != null) ? this.BarPositions.FirstOrDefault(b => b.BarPositionID == position.BarPosition.BarPositionID) ?? position.BarPosition : BarPosition.NABarPosition;
                    this.PaddlePosition = (position.PaddlePosition != null) ? this.PaddlePositions.FirstOrDefault(p => p.PaddlePositionId == position.PaddlePosition.PaddlePositionId) ?? position.PaddlePosition : PaddlePosition.NAPaddlePosition;
                    this.FootPosition = (position.FootPosition != null) ? this.FootPositions.FirstOrDefault(f => f.FootPositionId == position.FootPosition.FootPositionId) ?? position.FootPosition : FootPositionWithImage.NAFootPosition;
                    this.RotationPosition = (position.RotationPosition != null) ? this.RotationPositions?.FirstOrDefault(r => r.RotationPositionId == position.RotationPosition.RotationPositionId) ?? position.RotationPosition : RotationPosition.NARotationPosition;
                    // The position setters already recomputed IsDefaultPosition; a position marked
                    // default keeps it true.
                    this.IsDefaultPosition = position.IsDefault || this.IsDefaultPosition;
                }
                else
                {
                    // No saved position and no config resets bar, paddle and foot to
                    // not-applicable with the default rotation.
                    this.ResetAthletePosition(true);
                }

                // Listeners receive the new position text and the test buttons are refreshed
                // before updates are allowed again.
                this.eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Publish(this.GenerateDevicePositionString());
                this.eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();

                this.isPositionAllowedToUpdate = true;
            }
            catch (TaskCanceledException taskCanceledException)
            {
                Log.Information(
                    taskCanceledException,
                    "{DownloadAthletePositionAsync} Cancelled:",
                    nameof(this.DownloadAthletePositionAsync));
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(
                    operationCanceledException,
                    "{DownloadAthletePositionAsync} Cancelled:",
                    nameof(this.DownloadAthletePositionAsync));
            }
        }

        private void UpdateMaxAndAverage(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabled matters; because the sender does not say which collection the item
            // belongs to, the aggregates and counts of all four collections are raised.
            if (e.PropertyName == nameof(Force.IsEnabled))
            {
                this.RaisePropertyChanged(nameof(this.MaxAdduction));
                this.RaisePropertyChanged(nameof(this.MaxAbduction));
                this.RaisePropertyChanged(nameof(this.AverageAdduction));
                this.RaisePropertyChanged(nameof(this.AverageAbduction));
                this.RaisePropertyChanged(nameof(this.RepLeftAdductionResults));
                this.RaisePropertyChanged(nameof(this.RepRightAdductionResults));
                this.RaisePropertyChanged(nameof(this.RepLeftAbductionResults));
                this.RaisePropertyChanged(nameof(this.RepRightAbductionResults));
                this.RaisePropertyChanged(nameof(this.RepLeftAbductionIsEnabledCount));
                this.RaisePropertyChanged(nameof(this.RepRightAbductionIsEnabledCount));
                this.RaisePropertyChanged(nameof(this.RepLeftAdductionIsEnabledCount));
                this.RaisePropertyChanged(nameof(this.RepRightAdductionIsEnabledCount));
            }
        }

        private void RepLeftAdductionResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raises the collection property and its enabled count so bindings that read them
            // directly refresh.
            this.RaisePropertyChanged(nameof(this.RepLeftAdductionResults));
            this.RaisePropertyChanged(nameof(this.RepLeftAdductionIsEnabledCount));
        }

        private void RepRightAdductionResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.RepRightAdductionResults));
            this.RaisePropertyChanged(nameof(this.RepRightAdductionIsEnabledCount));
        }

        private void RepLeftAbductionResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.RepLeftAbductionResults));
            this.RaisePropertyChanged(nameof(this.RepLeftAbductionIsEnabledCount));
        }

        private void RepRightAbductionResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.RepRightAbductionResults));
            this.RaisePropertyChanged(nameof(this.RepRightAbductionIsEnabledCount));
        }

        private async void TeamSelected_EventHandler((Team, bool) e)
        {
            // Item2 of the tuple is passed as forceDownload to both steps, and the finder is
            // replaced before test types are loaded so flattening uses it.
            await this.UpdateExerciseConfigFinderAsync(e.Item2);

            await this.LoadTestTypesAsync(e.Item2);
        }
    }
}
