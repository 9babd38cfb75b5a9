/*
 * Drives the live force chart for a four-paddle bar device in two modes, a single test and a
 * guided training program, both selected through the shared training context. Start, pause,
 * discard, zero and finish arrive as commands or as TestButtonEvent messages. Starting configures
 * the data logger from the selected device and subscribes to its sample and repetition events;
 * pausing detaches them again. Each batch of samples is appended to four geared chart series,
 * trimmed from the front once it nears the X-axis limit, and folded into running maxima, minima
 * and live-max values on background tasks. Training-state changes place section markers, restart
 * or pause logging and adjust the zoom, and finishing redraws the whole recording from the raw
 * results the context holds.
 */
using LiveCharts.Defaults;
using LiveCharts.Geared;
using Prism.Commands;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.ViewModels;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using LiveCharts.Wpf;
using System.Windows.Media;
using LiveCharts;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using vc = Prirarel.RalriVex.Core.Extensions.TimeSpanExtension;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    using Resources = Prirarel.RalriVex.GroinBar.Properties.Resources;
    using TrainingStates = Prirarel.RalriVex.Core.Models.Enums.TrainingState;

    internal partial class ChartsControlViewModel : BindableBase
    {
        #region Member Variable

        /// <summary>
        /// X-axis span, in samples, used by the Default and ResetDefaultX views. It is static, so
        /// when AdjustMaxXAxis rewrites it as 15 seconds times the sample frequency, every instance
        /// of this view model sees the new value. The initial 1500 is what 15 seconds gives at 100
        /// Hz.
        /// </summary>
        private static double maxXAxis = 1500;
        private const double MaxYAxis = 600;
        /// <summary>
        /// Fraction of MaxX that the longest trace may fill before DataReceived_EventHandler drops
        /// samples from its front. With MaxX at 1500 the limit is (int)(1500 * 0.95) = 1425 points,
        /// so a trace of 1450 points loses its oldest 25.
        /// </summary>
        private static readonly double ThresholdToIncreaseMaxX = 0.95;
        /// <summary>
        /// Dash pattern shared by every gray training-state section marker added to
        /// TrainingStateSections.
        /// </summary>
        private static readonly DoubleCollection StrokeDashArray = new DoubleCollection { 2, 2 };
        /// <summary>
        /// Interval between keep-alive calls to the data logger while recording runs: two minutes
        /// thirty seconds. StartTest passes it to KeepTestAlive.
        /// </summary>
        private static readonly TimeSpan KeepTestAliveDefaultTimeSpan = new TimeSpan(0, 2, 30);

        private readonly IEventAggregator eventAggregator;
        private readonly IDataLogger dataLogger;
        private readonly IUSBDeviceService usbDeviceService;
        private readonly AthleteContext userAthleteContext;
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly GroinBarTestHistoryContext groinBarTestHistoryContext;
        private readonly ExperimentalContext experimentalContext;
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Chart series for inner-left, inner-right, outer-left and outer-right force, in that
        /// order; the "2" pair holds the outer paddles. Each handler that feeds, trims or clears
        /// traces must treat all four the same way, or their X positions drift apart.
        /// </summary>
        private GearedValues<double> leftForceValues;
        private GearedValues<double> rightForceValues;
        private GearedValues<double> leftForce2Values;
        private GearedValues<double> rightForce2Values;
        /// <summary>
        /// Vertical markers on the X axis. Their Value is a sample count, so they only line up with
        /// the traces until samples start being trimmed from the front.
        /// </summary>
        private SectionsCollection trainingStateSections;
        /// <summary>
        /// Axis limits bound to the chart. ResetView sets them to double.NaN to let the chart fit
        /// that limit to the data, and the Y-growth code in DataReceived_EventHandler leaves a NaN
        /// limit alone.
        /// </summary>
        private double maxY;
        private double minY;
        private double maxX;
        private double minX;
        private double viewRange;
        /// <summary>
        /// Running extremes per side. Each new test or clear resets them to 0, and they are only
        /// ever widened, so the maxima never fall below 0 and the minima never rise above 0.
        /// </summary>
        private double maxLeft;
        private double maxRight;
        private double minLeft;
        private double minRight;
        private int targetUpperBound;
        private int targetLowerBound;
        /// <summary>
        /// Becomes true the first time traces lose samples from their front. While it is true,
        /// TrainingState_PropertyChanged adds no ProgramStart marker, because a sample count would
        /// no longer match the shifted trace.
        /// </summary>
        private bool updateAxisView;
        private bool showXLabel;
        /// <summary>
        /// Milliseconds per sample, used by XFormat and set from Frequency. For example, 1000 / 50
        /// Hz gives 20, so sample index 150 formats as 3000 ms.
        /// </summary>
        private double xFormatModifier;
        private double axisUnit;
        /// <summary>
        /// Set by ReEvaluateForceTraceVisibility from the active test type and read by the data and
        /// repetition handlers, some of them on worker threads. When isOneForce is true, only the
        /// trace of oneForcePaddle is fed and trimmed.
        /// </summary>
        private bool isOneForce = false;
        private PaddleSide oneForcePaddle;
        /// <summary>
        /// A new source is created on each StartTest and cancelled by PauseTest, which ends the
        /// keep-alive loop tied to its token.
        /// </summary>
        CancellationTokenSource resumeTokenSource;
        /// <summary>
        /// Legend and visibility descriptors for the four paddle traces, exposed through the
        /// matching properties and re-evaluated whenever the test type or mode changes.
        /// </summary>
        private ForceTraceViewModel innerLeftForces;
        private ForceTraceViewModel innerRightForces;
        private ForceTraceViewModel outerLeftForces;
        private ForceTraceViewModel outerRightForces;

        #endregion Member Variable

        #region Constructor
        /// <summary>
        /// Builds the parts that need no services: the commands, four empty low-quality series,
        /// trace descriptors and the default view of ±600 N by 1500 samples. Each descriptor takes
        /// its brush from the application resources, or a fixed colour when the resource is missing
        /// or is not a SolidColorBrush. Pause's availability is additionally re-queried through
        /// ObservesProperty on IsTestRunning.Value.
        /// </summary>
        public ChartsControlViewModel()
        {
            StartTestCommand = new DelegateCommand(StartTest, CanStartTest);
            PauseTestCommand = new DelegateCommand(PauseTest, CanPauseTest).ObservesProperty(() => IsTestRunning.Value);
            DiscardTestCommand = new DelegateCommand(DiscardTest);
            ZeroTestCommand = new DelegateCommand(ZeroDevice);
            FinishTestCommand = new DelegateCommand(FinishTest);
            ToggleShowHideForceTraceCommand = new DelegateCommand<ForceTraceViewModel>(ToggleShowHideForceTrace, CanToggleShowHideForceTrace);

            leftForceValues = new GearedValues<double> { Quality = Quality.Low };
            rightForceValues = new GearedValues<double> { Quality = Quality.Low };
            leftForce2Values = new GearedValues<double> { Quality = Quality.Low };
            rightForce2Values = new GearedValues<double> { Quality = Quality.Low };

            // Left paddles are blue and right paddles are orange. Inner and outer traces share a
            // colour and differ only by Tag, which is the value ToggleShowHideForceTrace switches
            // on.
            innerLeftForces = new ForceTraceViewModel
            {
                Tag = "InnerLeft",
                Stroke = Application.Current.TryFindResource("Prirarel.Blue.ColorBrush") as SolidColorBrush ?? new SolidColorBrush(Color.FromRgb(0, 162, 255))
            };
            innerRightForces = new ForceTraceViewModel
            {
                Tag = "InnerRight",
                Stroke = Application.Current.TryFindResource("Prirarel.Orange.ColorBrush") as SolidColorBrush ?? new SolidColorBrush(Color.FromRgb(255, 122, 0))
            };
            outerLeftForces = new ForceTraceViewModel
            {
                Tag = "OuterLeft",
                Stroke = Application.Current.TryFindResource("Prirarel.Blue.ColorBrush") as SolidColorBrush ?? new SolidColorBrush(Color.FromRgb(0, 162, 255))
            };
            outerRightForces = new ForceTraceViewModel
            {
                Tag = "OuterRight",
                Stroke = Application.Current.TryFindResource("Prirarel.Orange.ColorBrush") as SolidColorBrush ?? new SolidColorBrush(Color.FromRgb(255, 122, 0))
            };

            // The three traces below act only as legend entries. CanToggleShowHideForceTrace
            // rejects their tags, and no sample in this class is ever added to them.
            var repTargetTrace = new ForceTraceViewModel
            {
                Title = Resources.RepetitionTarget,
                Tag = "RepTarget",
                Stroke = Application.Current.TryFindResource("Prirarel.Green.50.ColorBrush") as SolidColorBrush
                         ?? new SolidColorBrush(Colors.Green) { Opacity = 0.5 }
            };
            var maxMinLeftTrace = new ForceTraceViewModel
            {
                Title = Resources.MaxMinLeftForce,
                Tag = "MaxMinLeft",
                Stroke = Application.Current.TryFindResource("Prirarel.Blue.50.ColorBrush") as SolidColorBrush
                         ?? new SolidColorBrush(Color.FromRgb(0, 162, 255)) { Opacity = 0.5 },
                StrokeDashArray = new DoubleCollection { 2 }
            };
            var maxMinRightTrace = new ForceTraceViewModel
            {
                Title = Resources.MaxMinRightForce,
                Tag = "MaxMinRight",
                Stroke = Application.Current.TryFindResource("Prirarel.Orange.50.ColorBrush") as SolidColorBrush
                         ?? new SolidColorBrush(Color.FromRgb(255, 122, 0)) { Opacity = 0.5 },
                StrokeDashArray = new DoubleCollection { 2 }
            };

            // The four paddle traces come first, then the repetition target and the two dashed
            // max/min references.
            ForceTraces = new List<ForceTraceViewModel>
            {
                InnerLeftForces,
                InnerRightForces,
                OuterLeftForces,
                OuterRightForces,
                repTargetTrace,
                maxMinLeftTrace,
                maxMinRightTrace
            };

            // Initial view: X from 0 to the static span and Y symmetric at ±600. Because
            // UpdateAxisView starts false, no trimming has happened yet.
            trainingStateSections = new SectionsCollection();
            maxX = maxXAxis;
            maxY = MaxYAxis;
            minY = -MaxYAxis;
            minX = 0;
            UpdateAxisView = false;
            ShowXLabel = true;
            // Y labels read as newtons: a value of 250 formats as "250 N".
            YFormatter = value => string.Format("{0} N", value);
            // This default X label treats each sample as 0.02 s, so point 150 reads as 3 seconds.
            // The service constructor replaces it with XFormat, which follows the actual
            // frequency.
            XFormatter = value => string.Format("{0} {1}", value * 0.02, Resources.Second);
        }

        /// <summary>
        /// Wires the view model to the shared training context. Nearly every read-only property
        /// here is a live projection of a context property. Changes to the context's raw results,
        /// training state, test type and mode drive the charting and trace visibility. The
        /// finalizer removes the message-bus subscription and these handlers again.
        /// </summary>
        public ChartsControlViewModel(IEventAggregator eventAggregator, IDataLogger dataLogger, IUSBDeviceService usbDeviceService, AthleteContext userAthleteContext,
            GroinBarTrainingContext groinBarTrainingContext, GroinBarTestHistoryContext groinBarTestHistoryContext, ExperimentalContext experimentalContext,
            IRegionManager regionManager) : this()
        {
            this.userAthleteContext = userAthleteContext;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.groinBarTestHistoryContext = groinBarTestHistoryContext;
            this.experimentalContext = experimentalContext;
            this.usbDeviceService = usbDeviceService;
            this.dataLogger = dataLogger;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            // Test buttons shown elsewhere reach this view model through the message bus and are
            // routed to the same commands in TestButtonEvent_Handler.
            this.eventAggregator.GetEvent<TestButtonEvent>().Subscribe(TestButtonEvent_Handler);

            // A null attachment state counts as attached.
            IsBarFrameAttached = groinBarTrainingContext.ObserveProperty(m => m.IsBarFrameAttached, true)
                                                .Select(i => i ?? true)
                                                .ToReadOnlyReactiveProperty();

            IsDynoTest = groinBarTrainingContext.ObserveProperty(m => m.IsDynoTestType, true)
                                   .ToReadOnlyReactiveProperty<bool>();

            // The test-type stream is shared by TestType and RepTarget. Any change of type, of
            // training type or of mode re-runs ReEvaluateForceTraceVisibility.
            var testTypeObs = groinBarTrainingContext.ObserveProperty(c => c.FlattenedTestType, true);
            TestType = testTypeObs.ToReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem>();
            TestType.PropertyChanged += ReEvaluateForceTraceVisibility;

            var currentExerciseItemObs = groinBarTrainingContext.ObserveProperty(c => c.CurrentExerciseItem, true);
            ExerciseItem = currentExerciseItemObs.ToReadOnlyReactiveProperty();
            // The training-mode counterpart of TestType. The current exercise's config is resolved
            // and mapped to its test type with position; the result is null when there is no
            // current exercise or no match.
            TrainingTestType = currentExerciseItemObs
                .Select(e => e?.EnsureExerciseConfig(groinBarTrainingContext.ExerciseConfigFinder, false)
                              ?.FindTestTypeWithPosition(groinBarTrainingContext.FlattenedTestTypes))
                .ToReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem>();
            TrainingTestType.PropertyChanged += ReEvaluateForceTraceVisibility;

            IsTrainingMode = groinBarTrainingContext.ObserveProperty(c => c.IsTrainingMode, true)
                .ToReadOnlyReactiveProperty<bool>();
            IsTrainingMode.PropertyChanged += IsTrainingMode_PropertyChanged;
            IsTrainingMode.PropertyChanged += ReEvaluateForceTraceVisibility;

            var repThresholdObs = groinBarTrainingContext.ObserveProperty(c => c.RepThreshold);
            // The repetition target is 0 in training mode. Otherwise it is the context threshold,
            // or 75 when that is null; for example, a test with RepThreshold unset gives 75. The
            // test-type stream only forces a fresh emission on each type change, and its value is
            // discarded.
            RepTarget = testTypeObs.CombineLatest(IsTrainingMode.CombineLatest(repThresholdObs, (i, r) => i ? 0 : r ?? 75),
                                                 (t, r) => r).ToReactiveProperty();
            // Inner paddles count as active when no test type is chosen yet, when the type marks
            // them active, or when it is a dyno type.
            InnerPaddlesAreActive = TestType.Select(t => t == null || t.InnerPaddlesAreActive || t.IsDynoTestType()).ToReadOnlyReactiveProperty();
            OuterPaddlesAreActive = TestType.Select(t => t?.OuterPaddlesAreActive ?? true).ToReadOnlyReactiveProperty();

            InnerLeftDescription = TestType.Select(t => t?.InnerLeftDescription).ToReadOnlyReactiveProperty();
            InnerRightDescription = TestType.Select(t => t?.InnerRightDescription).ToReadOnlyReactiveProperty();
            OuterLeftDescription = TestType.Select(t => t?.OuterLeftDescription).ToReadOnlyReactiveProperty();
            OuterRightDescription = TestType.Select(t => t?.OuterRightDescription).ToReadOnlyReactiveProperty();

            TrainingInnerPaddlesAreActive = TrainingTestType.Select(t => t?.InnerPaddlesAreActive ?? true).ToReadOnlyReactiveProperty();
            TrainingOuterPaddlesAreActive = TrainingTestType.Select(t => t?.OuterPaddlesAreActive ?? true).ToReadOnlyReactiveProperty();

            TrainingInnerLeftDescription = TrainingTestType.Select(t => t?.InnerLeftDescription).ToReadOnlyReactiveProperty();
            TrainingInnerRightDescription = TrainingTestType.Select(t => t?.InnerRightDescription).ToReadOnlyReactiveProperty();
            TrainingOuterLeftDescription = TrainingTestType.Select(t => t?.OuterLeftDescription).ToReadOnlyReactiveProperty();
            TrainingOuterRightDescription = TrainingTestType.Select(t => t?.OuterRightDescription).ToReadOnlyReactiveProperty();

            IsInnerLeftVisible = groinBarTrainingContext.ObserveProperty(c => c.IsInnerLeftVisible, true).ToReadOnlyReactiveProperty<bool>();
            IsInnerRightVisible = groinBarTrainingContext.ObserveProperty(c => c.IsInnerRightVisible, true).ToReadOnlyReactiveProperty<bool>();
            IsOuterLeftVisible = groinBarTrainingContext.ObserveProperty(c => c.IsOuterLeftVisible, true).ToReadOnlyReactiveProperty<bool>();
            IsOuterRightVisible = groinBarTrainingContext.ObserveProperty(c => c.IsOuterRightVisible, true).ToReadOnlyReactiveProperty<bool>();

            // Two-way synchronised with the context. StartTest and PauseTest set the context flag,
            // the change flows back into this property, and the subscription then re-queries
            // whether Pause can run.
            IsTestRunning = groinBarTrainingContext.ToReactivePropertyAsSynchronized(c => c.IsTestRunning);
            IsTestRunning.Subscribe(_ => ((DelegateCommand)PauseTestCommand).RaiseCanExecuteChanged());

            // Redraws the charts when stored raw results change outside a running test. StartTest
            // detaches this handler and DiscardTest attaches it again.
            groinBarTrainingContext.RawResultsForFourInputs.CollectionChanged += RawResultsCollectionChanged_Handler;

            TrainingState = groinBarTrainingContext.ObserveProperty(t => t.CurrentTrainingState)
                                .ToReadOnlyReactiveProperty<TrainingState>();
            TrainingState.PropertyChanged += TrainingState_PropertyChanged;

            // Smallest X range, equal to three seconds of samples: 150 at 50 Hz.
            MinRangeX = groinBarTrainingContext.ObserveProperty(t => t.Frequency).Select(f => f * 3).ToReadOnlyReactiveProperty<int>();
            // Replaces the fixed 0.02 s label with one that follows xFormatModifier.
            XFormatter = XFormat;
            Frequency = groinBarTrainingContext.ObserveProperty(t => t.Frequency).ToReadOnlyReactiveProperty<int>();
            // Each frequency change rescales the X axis and updates the label modifier.
            Frequency.PropertyChanged += Frequency_PropertyChanged;

            // AxisUnit holds the sample frequency and is refreshed on every StartTest.
            AxisUnit = groinBarTrainingContext.Frequency;
        }

        #endregion Constructor

        #region Destructor/Finalizer

        /// <summary>
        /// Detaches from the message bus and from the context's events. Only the service
        /// constructor assigns eventAggregator, so an instance built with the parameterless
        /// constructor returns straight away.
        /// </summary>
        ~ChartsControlViewModel()
        {
            if (eventAggregator == null)
            {
                return;
            }

            eventAggregator.GetEvent<TestButtonEvent>().Unsubscribe(TestButtonEvent_Handler);
            groinBarTrainingContext.RawResultsForFourInputs.CollectionChanged -= RawResultsCollectionChanged_Handler;
            Frequency.PropertyChanged -= Frequency_PropertyChanged;
            TestType.PropertyChanged -= ReEvaluateForceTraceVisibility;
            TrainingTestType.PropertyChanged -= ReEvaluateForceTraceVisibility;
            IsTrainingMode.PropertyChanged -= IsTrainingMode_PropertyChanged;
            IsTrainingMode.PropertyChanged -= ReEvaluateForceTraceVisibility;
            TrainingState.PropertyChanged -= TrainingState_PropertyChanged;
        }

        #endregion

        #region Public Properties
        public double AxisUnit
        {
            get { return axisUnit; }
            set { SetProperty(ref axisUnit, value); }
        }

        public Func<double, string> YFormatter { get; private set; }

        public Func<double, string> XFormatter { get; private set; }

        public GearedValues<double> LeftForceValues
        {
            get { return leftForceValues; }
            set { SetProperty(ref leftForceValues, value); }
        }

        public GearedValues<double> RightForceValues
        {
            get { return rightForceValues; }
            set { SetProperty(ref rightForceValues, value); }
        }

        public GearedValues<double> LeftForce2Values
        {
            get { return leftForce2Values; }
            set { SetProperty(ref leftForce2Values, value); }
        }

        public GearedValues<double> RightForce2Values
        {
            get { return rightForce2Values; }
            set { SetProperty(ref rightForce2Values, value); }
        }

        public List<ForceTraceViewModel> ForceTraces { get; }

        public ForceTraceViewModel InnerLeftForces
        {
            get { return innerLeftForces; }
            private set { SetProperty(ref innerLeftForces, value); }
        }

        public ForceTraceViewModel InnerRightForces
        {
            get { return innerRightForces; }
            private set { SetProperty(ref innerRightForces, value); }
        }

        public ForceTraceViewModel OuterLeftForces
        {
            get { return outerLeftForces; }
            private set { SetProperty(ref outerLeftForces, value); }
        }

        public ForceTraceViewModel OuterRightForces
        {
            get { return outerRightForces; }
            private set { SetProperty(ref outerRightForces, value); }
        }

        public double MaxY
        {
            get { return maxY; }
            set { SetProperty(ref maxY, value); }
        }

        public double MinY
        {
            get { return minY; }
            set { SetProperty(ref minY, value); }
        }

        public double MaxX
        {
            get { return maxX; }
            set { SetProperty(ref maxX, value); }
        }

        public double MinX
        {
            get { return minX; }
            set { SetProperty(ref minX, value); }
        }

        public double ViewRange
        {
            get { return viewRange; }
            set { SetProperty(ref viewRange, value); }
        }

        public double MaxLeft
        {
            get { return maxLeft; }
            set { SetProperty(ref maxLeft, value); }
        }

        public double MaxRight
        {
            get { return maxRight; }
            set { SetProperty(ref maxRight, value); }
        }

        public double MinLeft
        {
            get { return minLeft; }
            set { SetProperty(ref minLeft, value); }
        }

        public double MinRight
        {
            get { return minRight; }
            set { SetProperty(ref minRight, value); }
        }
        public ReactiveProperty<int> RepTarget { get; private set; }

        public int TargetUpperBound
        {
            get { return targetUpperBound; }
            set { SetProperty(ref targetUpperBound, value); }
        }

        public int TargetLowerBound
        {
            get { return targetLowerBound; }
            set { SetProperty(ref targetLowerBound, value); }
        }

        public ReadOnlyReactiveProperty<ExerciseItem> ExerciseItem { get; }

        public ReactiveProperty<bool> IsTestRunning { get; }

        [Obsolete]
        public ReadOnlyReactiveProperty<bool> IsBarFrameAttached { get; private set; }

        public ReadOnlyReactiveProperty<bool> InnerPaddlesAreActive { get; }

        public ReadOnlyReactiveProperty<bool> OuterPaddlesAreActive { get; }

        public ReadOnlyReactiveProperty<string> InnerLeftDescription { get; }

        public ReadOnlyReactiveProperty<string> InnerRightDescription { get; }

        public ReadOnlyReactiveProperty<string> OuterLeftDescription { get; }

        public ReadOnlyReactiveProperty<string> OuterRightDescription { get; }

        public ReadOnlyReactiveProperty<bool> IsDynoTest { get; private set; }

        public ReadOnlyReactiveProperty<bool> IsTrainingMode { get; private set; }

        public ReadOnlyReactiveProperty<bool> IsInnerLeftVisible { get; }

        public ReadOnlyReactiveProperty<bool> IsInnerRightVisible { get; }

        public ReadOnlyReactiveProperty<bool> IsOuterLeftVisible { get; }

        public ReadOnlyReactiveProperty<bool> IsOuterRightVisible { get; }

        public ReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem> TestType { get; private set; }

        public ReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem> TrainingTestType { get; private set; }

        public ReadOnlyReactiveProperty<bool> TrainingInnerPaddlesAreActive { get; }

        public ReadOnlyReactiveProperty<bool> TrainingOuterPaddlesAreActive { get; }

        public ReadOnlyReactiveProperty<string> TrainingInnerLeftDescription { get; }

        public ReadOnlyReactiveProperty<string> TrainingInnerRightDescription { get; }

        public ReadOnlyReactiveProperty<string> TrainingOuterLeftDescription { get; }

        public ReadOnlyReactiveProperty<string> TrainingOuterRightDescription { get; }

        public SectionsCollection TrainingStateSections
        {
            get { return trainingStateSections; }
            set { SetProperty(ref trainingStateSections, value); }
        }

        public bool UpdateAxisView
        {
            get { return updateAxisView; }
            set { SetProperty(ref updateAxisView, value); }
        }

        public bool ShowXLabel
        {
            get { return showXLabel; }
            set { SetProperty(ref showXLabel, value); }
        }

        public ReadOnlyReactiveProperty<int> MinRangeX { get; private set; }

        public ReadOnlyReactiveProperty<int> Frequency { get; }

        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        public ICommand StartTestCommand { get; }

        public ICommand PauseTestCommand { get; }

        public ICommand DiscardTestCommand { get; }

        public ICommand ZeroTestCommand { get; }

        public ICommand FinishTestCommand { get; }

        public ICommand ToggleShowHideForceTraceCommand { get; }

        /// <summary>
        /// Inner paddles are always charted in training mode. In a test they are charted only when
        /// a test type is chosen whose inner paddles are active or that is a dyno type.
        /// </summary>
        bool CanRecordInnerPaddles => (groinBarTrainingContext.IsTrainingMode || (!groinBarTrainingContext.IsTrainingMode && TestType.Value != null &&
                                                       (TestType.Value.InnerPaddlesAreActive || TestType.Value.IsDynoTestType()))
                                      );

        /// <summary>
        /// Outer paddles are always charted in training mode. In a test they are charted only when
        /// the chosen type marks them active, so a null type gives false.
        /// </summary>
        bool CanRecordOuterPaddles => (groinBarTrainingContext.IsTrainingMode || (!groinBarTrainingContext.IsTrainingMode && TestType.Value?.OuterPaddlesAreActive == true));
        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Training needs a device, an athlete and a selected program. A test needs a device, an
        /// athlete, a test type and all four positions. Any null among them makes Start
        /// unavailable.
        /// </summary>
        private bool CanStartTest()
        {
            if (groinBarTrainingContext.IsTrainingMode)
            {
                return usbDeviceService?.SelectedDevice != null
                    && userAthleteContext?.SelectedAthlete != null
                    && groinBarTrainingContext.SelectedTrainingProgram != null;
            }
            else
            {
                return usbDeviceService?.SelectedDevice != null
                    && userAthleteContext?.SelectedAthlete != null
                    && groinBarTrainingContext?.FlattenedTestType != null
                    && groinBarTrainingContext?.FootPosition != null
                    && groinBarTrainingContext?.BarPosition != null
                    && groinBarTrainingContext?.PaddlePosition != null
                    && groinBarTrainingContext?.RotationPosition != null;
            }
        }
        /// <summary>
        /// Pushes the selected device's port, version, BLE flag, id and sample rate into the data
        /// logger before logging starts; the rate is passed as text such as "50Hz". Any exception
        /// becomes a user popup plus a DeviceErrorEvent, pauses the exercise and returns false, so
        /// StartTest stops before attaching any handler.
        /// </summary>
        private bool InitializeDevice()
        {
            try
            {
                dataLogger.SetComPortNumber(usbDeviceService.SelectedDevice.COMPort);
                dataLogger.SetDeviceVersion(usbDeviceService.SelectedDevice.DeviceVersion);
                // The device counts as BLE only when its description is exactly "BLE".
                dataLogger.SetIsBLE(usbDeviceService.SelectedDevice.DeviceDescription == "BLE");
                dataLogger.SetBleDeviceId(usbDeviceService.SelectedDevice.DeviceId);
                dataLogger.SetSampleRate($"{groinBarTrainingContext.Frequency}Hz", usbDeviceService.SelectedDevice.DeviceDescription);
            }
            catch (Exception e)
            {
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.StartPause, Resources.InitialiseDeviceError, false, null));
                eventAggregator.GetEvent<DeviceErrorEvent>().Publish();
                Log.Error(e, "Unable to Start Test");
                groinBarTrainingContext.PauseExercise();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts or resumes recording. In a test, it either resumes the paused logger, when
        /// selection is already disabled, or clears the context and charts and starts fresh
        /// logging. In training, it initialises the exercise on a fresh start and aborts if
        /// StartExercise reports false. Both paths then start the keep-alive loop, show all traces
        /// and lock selection. Logger handlers are attached only after device setup succeeds.
        /// </summary>
        private async void StartTest()
        {
            Log.Debug("StartTest: Begin.");
            AxisUnit = groinBarTrainingContext.Frequency;
            // The raw-results handler stays detached for the run, because
            // DataReceived_EventHandler draws the live samples itself. DiscardTest is where it is
            // attached again.
            groinBarTrainingContext.RawResultsForFourInputs.CollectionChanged -= RawResultsCollectionChanged_Handler;

            Action resumeTestAction = null;
            NordbordTest.Mode testMode;

            if (!groinBarTrainingContext.IsTrainingMode)
            {
                if (!InitializeDevice())
                {
                    return;
                }

                SetEventHandlers();

                // The logger mode is derived from the name of the flattened test type.
                testMode = NordbordTest.ToEnum(groinBarTrainingContext.FlattenedTestType.Name, false, false);
                resumeTestAction = () =>
                {
                    dataLogger.ResumeLogging(0, testMode, TestSelection.Mode.SingleTest, usbDeviceService.SelectedDevice.AttachmentType, usbDeviceService.SelectedDevice.DeviceDescription);
                };

                // Selection stays disabled after a pause, so a disabled selection marks a paused
                // test. In that case the logger resumes on the existing data instead of starting
                // over.
                if (!groinBarTrainingContext.IsSelectionEnabled)
                {
                    resumeTestAction.Invoke();

                    Log.Information("StartTest: Resume Previous Test.");
                }
                else
                {
                    // Fresh test: the context results, the charts and the per-side extremes are
                    // all reset before logging starts, so leftover values from a previous test
                    // cannot widen the new ranges.
                    groinBarTrainingContext.Clear();
                    ZeroCharts();
                    MaxLeft = 0;
                    MaxRight = 0;
                    MinLeft = 0;
                    MinRight = 0;
                    // The rep detection threshold is the target when it is positive, otherwise 75,
                    // and is raised to at least 10. A target of 5 becomes 10, and a target of 0
                    // becomes 75.
                    var repDetection = RepTarget.Value > 0 ? RepTarget.Value : 75;
                    if (repDetection < 10)
                    {
                        repDetection = 10;
                    }
                    dataLogger.StartLogging(0, testMode, TestSelection.Mode.SingleTest, repDetection, usbDeviceService.SelectedDevice.AttachmentType, usbDeviceService.SelectedDevice.DeviceDescription, false);
                    // The test is stamped with the UTC time at which logging started.
                    groinBarTrainingContext.TestDate = DateTimeOffset.UtcNow;
                    Log.Information($"{nameof(StartTest)}: Start New Test. Test Mode [{testMode}], Rep Target [{repDetection}], Attachment [{usbDeviceService.SelectedDevice.AttachmentType}], Device [{usbDeviceService.SelectedDevice.DeviceDescription}]");
                }
            }
            else
            {
                if (!InitializeDevice())
                {
                    return;
                }

                // InitializeExercise runs only on a fresh start; when resuming, the exercise keeps
                // its progress.
                if (groinBarTrainingContext.IsSelectionEnabled)
                {
                    groinBarTrainingContext.InitializeExercise(false);
                }
                if (!await groinBarTrainingContext.StartExercise())
                {
                    // If CurrentTrainingState is still None, the exercise could not start at all,
                    // and the user is sent to the program builder with the missing force target
                    // message. Other failing states return without a message.
                    if (groinBarTrainingContext.CurrentTrainingState == TrainingStates.None) // Test Not Started but Exercise is still active (training not finished)
                    {
                        ShowErrorAndNavigateToTrainingProgramBuilder(Resources.NoForceTargetAvailable);
                    }
                    return;
                }

                SetEventHandlers();

                testMode = NordbordTest.Mode.Measurement;
                // Training logs with a repetition threshold of 0; progress is judged by the
                // exercise in TrainingMode_HandleDataChanged.
                var repThreshold = 0;
                dataLogger.StartLogging(0, testMode, TestSelection.Mode.SingleTest, repThreshold, usbDeviceService.SelectedDevice.AttachmentType, usbDeviceService.SelectedDevice.DeviceDescription, false);
                Log.Information($"{nameof(StartTest)}: Start New Training. Test Mode [{testMode}], Rep Detection [{repThreshold}], Attachment [{usbDeviceService.SelectedDevice.AttachmentType}], Device [{usbDeviceService.SelectedDevice.DeviceDescription}]");

                resumeTestAction = () =>
                {
                    dataLogger.ResumeLogging(0, testMode, TestSelection.Mode.SingleTest, usbDeviceService.SelectedDevice.AttachmentType, usbDeviceService.SelectedDevice.DeviceDescription);
                };
            }

            // Each start gets a fresh token, which PauseTest cancels.
            resumeTokenSource = new CancellationTokenSource();
            KeepTestAlive(resumeTokenSource.Token, KeepTestAliveDefaultTimeSpan);

            ShowAllForceTraces();

            // IsTestRunning is two-way bound, so this also refreshes Pause's availability.
            // Disabling selection is what lets the next start resume instead of starting over.
            groinBarTrainingContext.IsTestRunning = true;
            groinBarTrainingContext.IsSelectionEnabled = false;
            ShowXLabel = false;

            if (!groinBarTrainingContext.HasTestRun)
            {
                groinBarTrainingContext.HasTestRun = true;
            }
        }

        /// <summary>
        /// Pause is allowed while recording runs, or whenever raw results exist, so a stopped test
        /// that holds data can still be paused.
        /// </summary>
        private bool CanPauseTest()
        {
            return IsTestRunning.Value || groinBarTrainingContext.RawResultsForFourInputs.Any();
        }

        /// <summary>
        /// Stops logging and the keep-alive loop. A device error is reported, but the rest still
        /// runs: the exercise is paused in the finally block, handlers are detached and the running
        /// flag is cleared, leaving the view stopped. ShowForceTraceToCharts is cleared so that
        /// training samples stop reaching the chart.
        /// </summary>
        private void PauseTest()
        {
            if (!CanPauseTest())
            {
                return;
            }

            try
            {
                resumeTokenSource?.Cancel();
                dataLogger.StopLogging(usbDeviceService.SelectedDevice?.DeviceDescription);
            }
            catch (Exception e)
            {
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.StartPause, Resources.PauseTestError, false, null));
                eventAggregator.GetEvent<Core.Events.DeviceErrorEvent>().Publish();
                Log.Error(e, "Unable to Pause Test. Device is not ready");
            }
            finally
            {
                groinBarTrainingContext.PauseExercise(); // Should not throw exception
            }

            UnsetEventHandlers();
            groinBarTrainingContext.IsTestRunning = false;
            groinBarTrainingContext.ShowForceTraceToCharts = false;
        }
        /// <summary>
        /// Asks the logger to zero the device for the selected device type, then confirms with a
        /// popup on the Zero button.
        /// </summary>
        private void ZeroDevice()
        {
            dataLogger.ZeroCal(usbDeviceService.SelectedDevice.DeviceDescription);
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Zero, Resources.ZeroNowCompleted, false, null));
        }

        private void ZeroCharts()
        {
            ZeroCharts(true);
        }

        /// <summary>
        /// With resetView true, the axes are reset too: training keeps its Y zoom (ResetDefaultX),
        /// while a test restores ±600 N. The min/max values are kept in both cases.
        /// </summary>
        private void ZeroCharts(bool resetView)
        {
            if (resetView)
            {
                ClearCharts(false, groinBarTrainingContext.IsTrainingMode ? ViewState.ResetDefaultX : ViewState.Default);
            }
            else
            {
                ClearCharts(false);
            }
        }

        /// <summary>
        /// Stops recording, wipes the context's results and every charted value, and restores the
        /// default view. Removing the collection handler before adding it keeps exactly one
        /// subscription, whether or not StartTest had detached it.
        /// </summary>
        private void DiscardTest()
        {
            PauseTest();
            groinBarTrainingContext.Clear(true);
            MaxLeft = 0;
            MaxRight = 0;
            MinLeft = 0;
            MinRight = 0;
            ZeroCharts();
            ResetView(ViewState.Default);

            groinBarTrainingContext.RawResultsForFourInputs.CollectionChanged -= RawResultsCollectionChanged_Handler;
            groinBarTrainingContext.RawResultsForFourInputs.CollectionChanged += RawResultsCollectionChanged_Handler;
        }

        /// <summary>
        /// In training with a current exercise, finishing moves on to the next exercise and
        /// restarts recording rather than ending. Otherwise the test is marked finished and the
        /// whole recording is redrawn from the model, with the axes fitted to it.
        /// </summary>
        private void FinishTest()
        {
            if (groinBarTrainingContext.IsTrainingMode && groinBarTrainingContext.CurrentExerciseItem != null)
            {
                // Leaving the ramp counts as entering training. The assignment also reaches
                // TrainingState_PropertyChanged through the TrainingState projection.
                if (groinBarTrainingContext.CurrentTrainingState == TrainingStates.Ramp)
                {
                    groinBarTrainingContext.CurrentTrainingState = TrainingStates.Training;
                }
                groinBarTrainingContext.ProceedToNextExercise(true);
                StartTest();
                return;
            }
            groinBarTrainingContext.IsTestFinished = true;
            UpdateAxisView = false;
            ShowXLabel = true;
            // The view is fitted before the traces are cleared; DrawChartsFromModel fits it again
            // to the redrawn data.
            ResetView(ViewState.ShowAllPlusMargin);
            ZeroCharts(false); // Only reset the charts not the view
            Log.Information("FinishTest: Draw Charts from Model");
            if (groinBarTrainingContext.IsTrainingMode)
            {
                DrawTrainingChartsFromModel();
            }
            else
            {
                DrawChartsFromModel(groinBarTrainingContext.RawResultsForFourInputs);
            }
        }

        /// <summary>
        /// Only the four paddle traces can be toggled. A null trace, an empty tag or a
        /// reference-trace tag gives false, and tags are compared in lower case.
        /// </summary>
        private bool CanToggleShowHideForceTrace(ForceTraceViewModel forceTraceViewModel)
        {
            if (forceTraceViewModel == null || string.IsNullOrEmpty(forceTraceViewModel.Tag))
            {
                return false;
            }

            var tag = forceTraceViewModel.Tag.ToLower();
            if (tag == "target" || tag == "reptarget" || tag == "maxminleft" || tag == "maxminright")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Publishes a toggle request for the matching paddle series; the subscribers to the event
        /// change the visibility. Tags other than the four paddle traces do nothing. The method
        /// relies on CanToggleShowHideForceTrace having excluded a null or empty tag.
        /// </summary>
        private void ToggleShowHideForceTrace(ForceTraceViewModel forceTraceViewModel)
        {
            var tag = forceTraceViewModel.Tag.ToLower();
            switch (tag)
            {
                case "innerleft":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Publish(new ChartsSeriesVisibilityEventArgument { ToggleInnerLeftVisibility = true });
                    break;
                case "innerright":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Publish(new ChartsSeriesVisibilityEventArgument { ToggleInnerRightVisibility = true });
                    break;
                case "outerleft":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Publish(new ChartsSeriesVisibilityEventArgument { ToggleOuterLeftVisibility = true });
                    break;
                case "outerright":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Publish(new ChartsSeriesVisibilityEventArgument { ToggleOuterRightVisibility = true });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Routes bus messages from the test buttons to the commands, so both paths run the same
        /// logic. StartPause and unknown ids are ignored here.
        /// </summary>
        private void TestButtonEvent_Handler(TestButtonId testButtonId)
        {
            switch (testButtonId)
            {
                case TestButtonId.Start:
                    StartTestCommand.Execute(null);
                    break;
                case TestButtonId.Pause:
                    PauseTestCommand.Execute(null);
                    break;
                case TestButtonId.Discard:
                    DiscardTestCommand.Execute(null);
                    break;
                case TestButtonId.Zero:
                    ZeroTestCommand.Execute(null);
                    break;
                case TestButtonId.Finish:
                    FinishTestCommand.Execute(null);
                    break;
                case TestButtonId.StartPause:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles one batch of samples from the logger, on whatever thread raises DataReceived. In
        /// a test, samples are stored as raw results on a worker task. In a test, or in training
        /// while traces are shown, the values go into the chart series and old points are trimmed.
        /// Extremes, Y growth and live maxima are updated on further tasks, and the training logic
        /// gets the batch last. Empty batches are ignored.
        /// </summary>
        private void DataReceived_EventHandler(object sender, EventArgs e)
        {
            NordBordData dataPoint = e as NordBordData;
            if (dataPoint?.OutputList?.Any() != true)
            {
                return;
            }

            var dataOutputList = dataPoint.OutputList;

            if (!groinBarTrainingContext.IsTrainingMode)
            {
                // Test mode only. A one-force type stores just its paddle and the matching torque,
                // leaving the other fields at their defaults; any other paddle value stores all
                // four forces and both torques. In training, raw data is stored in
                // TrainingMode_HandleDataChanged instead.
                Task.Run(() =>
                {
                    switch (oneForcePaddle)
                    {
                        case PaddleSide.InnerLeft:
                            groinBarTrainingContext.RawResultsForFourInputs.AddRange(dataOutputList.Select(o =>
                            {
                                var item = new RawForceDataExtended
                                {
                                    InnerLeftForce = o.LeftInner,
                                    LeftTorque = o.LeftLegTorque,
                                    Ticks = o.Ticks
                                };
                                return item;
                            })); // Doesn't hurt the Ticks to be updated rapidly
                            break;
                        case PaddleSide.InnerRight:
                            groinBarTrainingContext.RawResultsForFourInputs.AddRange(dataOutputList.Select(o =>
                            {
                                var item = new RawForceDataExtended
                                {
                                    InnerRightForce = o.RightInner,
                                    RightTorque = o.RightLegTorque,
                                    Ticks = o.Ticks
                                };
                                return item;
                            }));
                            break;
                        case PaddleSide.OuterLeft:
                            groinBarTrainingContext.RawResultsForFourInputs.AddRange(dataOutputList.Select(o =>
                            {
                                var item = new RawForceDataExtended
                                {
                                    OuterLeftForce = o.LeftOuter,
                                    LeftTorque = o.LeftLegTorque,
                                    Ticks = o.Ticks
                                };
                                return item;
                            }));
                            break;
                        case PaddleSide.OuterRight:
                            groinBarTrainingContext.RawResultsForFourInputs.AddRange(dataOutputList.Select(o =>
                            {
                                var item = new RawForceDataExtended
                                {
                                    OuterRightForce = o.RightOuter,
                                    RightTorque = o.RightLegTorque,
                                    Ticks = o.Ticks
                                };
                                return item;
                            }));
                            break;
                        default:
                            groinBarTrainingContext.RawResultsForFourInputs.AddRange(dataOutputList.Select(o =>
                            {
                                var item = new RawForceDataExtended
                                {
                                    InnerLeftForce = o.LeftInner,
                                    InnerRightForce = o.RightInner,
                                    OuterLeftForce = o.LeftOuter,
                                    OuterRightForce = o.RightOuter,
                                    Ticks = o.Ticks,
                                    LeftTorque = o.LeftLegTorque,
                                    RightTorque = o.RightLegTorque
                                };
                                return item;
                            }));
                            break;
                    }
                });
            }

            if (!groinBarTrainingContext.IsTrainingMode || groinBarTrainingContext.ShowForceTraceToCharts)
            {
                // In one-force mode only the trace of the chosen paddle grows, and only when that
                // side is recordable. Combined or None paddle values feed every recordable trace,
                // as in the non-one-force branch.
                if (isOneForce)
                {
                    switch (oneForcePaddle)
                    {
                        case PaddleSide.InnerLeft:
                            if (CanRecordInnerPaddles)
                            {
                                LeftForceValues.AddRange(dataOutputList.Select(o => o.LeftInner));
                            }
                            break;
                        case PaddleSide.InnerRight:
                            if (CanRecordInnerPaddles)
                            {
                                RightForceValues.AddRange(dataOutputList.Select(o => o.RightInner));
                            }
                            break;
                        case PaddleSide.OuterLeft:
                            if (CanRecordOuterPaddles)
                            {
                                LeftForce2Values.AddRange(dataOutputList.Select(o => o.LeftOuter));
                            }
                            break;
                        case PaddleSide.OuterRight:
                            if (CanRecordOuterPaddles)
                            {
                                RightForce2Values.AddRange(dataOutputList.Select(o => o.RightOuter));
                            }
                            break;
                        default:
                            if (CanRecordInnerPaddles)
                            {
                                LeftForceValues.AddRange(dataOutputList.Select(o => o.LeftInner));
                                RightForceValues.AddRange(dataOutputList.Select(o => o.RightInner));
                            }
                            if (CanRecordOuterPaddles)
                            {
                                LeftForce2Values.AddRange(dataOutputList.Select(o => o.LeftOuter));
                                RightForce2Values.AddRange(dataOutputList.Select(o => o.RightOuter));
                            }
                            break;
                    }
                }
                else
                {
                    if (CanRecordInnerPaddles)
                    {
                        LeftForceValues.AddRange(dataOutputList.Select(o => o.LeftInner));
                        RightForceValues.AddRange(dataOutputList.Select(o => o.RightInner));
                    }

                    if (CanRecordOuterPaddles)
                    {
                        LeftForce2Values.AddRange(dataOutputList.Select(o => o.LeftOuter));
                        RightForce2Values.AddRange(dataOutputList.Select(o => o.RightOuter));
                    }
                }

                // count is the longest trace, or for a one-force test the trace of its paddle.
                // Combined or None paddle values fall back to the right-inner trace.
                var count = 0;
                if (!isOneForce)
                {
                    count = Math.Max(Math.Max(LeftForce2Values?.Count ?? 0, RightForce2Values?.Count ?? 0),
                                     Math.Max(LeftForceValues?.Count ?? 0, RightForceValues?.Count ?? 0));
                }
                else
                {
                    switch (oneForcePaddle)
                    {
                        case PaddleSide.OuterLeft:
                            count = LeftForce2Values.Count;
                            break;
                        case PaddleSide.OuterRight:
                            count = RightForce2Values.Count;
                            break;
                        case PaddleSide.InnerLeft:
                            count = LeftForceValues.Count;
                            break;
                        default:
                            count = RightForceValues.Count;
                            break;
                    }
                }

                // Points beyond 95% of MaxX are dropped from the front, so the chart scrolls
                // instead of compressing.
                var truncateBorder = count - (int)(MaxX * ThresholdToIncreaseMaxX); // The amount to be truncated from the the charts

                if (truncateBorder > 0)
                {
                    // On the first trim, the state markers are cleared once, because their X
                    // values are sample counts that no longer match once the head is removed.
                    if (!UpdateAxisView)
                    {
                        ClearTrainingStateSections();
                        UpdateAxisView = true;
                    }

                    // The traces are selected with the same rules used when appending, so only
                    // traces that grew are trimmed, and they stay aligned.
                    var forceTraceValues = new List<GearedValues<double>>();
                    if (isOneForce)
                    {
                        switch (oneForcePaddle)
                        {
                            case PaddleSide.InnerLeft:
                                if (CanRecordInnerPaddles)
                                {
                                    forceTraceValues.Add(LeftForceValues);
                                }
                                break;
                            case PaddleSide.InnerRight:
                                if (CanRecordInnerPaddles)
                                {
                                    forceTraceValues.Add(RightForceValues);
                                }
                                break;
                            case PaddleSide.OuterLeft:
                                if (CanRecordOuterPaddles)
                                {
                                    forceTraceValues.Add(LeftForce2Values);
                                }
                                break;
                            case PaddleSide.OuterRight:
                                if (CanRecordOuterPaddles)
                                {
                                    forceTraceValues.Add(RightForce2Values);
                                }
                                break;
                            default:
                                if (CanRecordInnerPaddles)
                                {
                                    forceTraceValues.Add(LeftForceValues);
                                    forceTraceValues.Add(RightForceValues);
                                }
                                if (CanRecordOuterPaddles)
                                {
                                    forceTraceValues.Add(LeftForce2Values);
                                    forceTraceValues.Add(RightForce2Values);
                                }
                                break;
                        }
                    }
                    else
                    {
                        if (CanRecordInnerPaddles)
                        {
                            forceTraceValues.Add(LeftForceValues);
                            forceTraceValues.Add(RightForceValues);
                        }
                        if (CanRecordOuterPaddles)
                        {
                            forceTraceValues.Add(LeftForce2Values);
                            forceTraceValues.Add(RightForce2Values);
                        }
                    }

                    foreach (var item in forceTraceValues)
                    {
                        for (int index = 0; index < truncateBorder; index++)
                        {
                            item.RemoveAt(0);
                        }
                    }
                }
            }

            // Extremes and live maxima are tracked in a test, and in training only while
            // RecordForceTrace is set.
            if (!groinBarTrainingContext.IsTrainingMode || groinBarTrainingContext.RecordForceTrace)
            {
                Task.Run(() =>
               {
                   // A maximum uses the larger of inner and outer for each sample, but only when
                   // oneForcePaddle carries the outer flag for that side. Otherwise the candidate
                   // is 0, which can never raise a maximum that starts at 0.
                   if (CanRecordOuterPaddles)
                   {
                       var maxLeft = (oneForcePaddle.HasFlag(PaddleSide.OuterLeft))
                                                           ? dataOutputList.Max(o => o.LeftInner > o.LeftOuter ? o.LeftInner : o.LeftOuter)
                                                           : 0;
                       var maxRight = (oneForcePaddle.HasFlag(PaddleSide.OuterRight))
                                                           ? dataOutputList.Max(o => o.RightInner > o.RightOuter ? o.RightInner : o.RightOuter)
                                                           : 0;
                       if (MaxLeft < maxLeft)
                       {
                           MaxLeft = maxLeft;
                       }
                       if (MaxRight < maxRight)
                       {
                           MaxRight = maxRight;
                       }
                   }

                   // Dyno types take their maxima straight from the inner channels.
                   if (groinBarTrainingContext.IsDynoTestType)
                   {
                       var maxLeft = dataOutputList.Max(o => o.LeftInner);
                       var maxRight = dataOutputList.Max(o => o.RightInner);
                       if (MaxLeft < maxLeft)
                       {
                           MaxLeft = maxLeft;
                       }
                       if (MaxRight < maxRight)
                       {
                           MaxRight = maxRight;
                       }
                   }

                   // Minima mirror the maxima, using the smaller of inner and outer for each
                   // sample and gated by the inner flag for each side. A candidate of 0 never
                   // lowers a minimum that starts at 0.
                   if (CanRecordInnerPaddles)
                   {
                       var minLeft = (oneForcePaddle.HasFlag(PaddleSide.InnerLeft))
                                           ? dataOutputList.Min(o => o.LeftInner < o.LeftOuter ? o.LeftInner : o.LeftOuter)
                                           : 0;
                       var minRight = (oneForcePaddle.HasFlag(PaddleSide.InnerRight))
                                           ? dataOutputList.Min(o => o.RightInner < o.RightOuter ? o.RightInner : o.RightOuter)
                                           : 0;
                       if (MinLeft > minLeft)
                       {
                           MinLeft = minLeft;
                       }
                       if (MinRight > minRight)
                       {
                           MinRight = minRight;
                       }
                   }

                   // Test mode only: the Y range grows to fit new peaks and never shrinks here.
                   // For example, a peak of 637 with MaxY at 600 gives 637 + 100 - 37 = 700, and a
                   // low of -637 gives -637 - 100 + 37 = -700.
                   if (!groinBarTrainingContext.IsTrainingMode)
                   {
                           if (!double.IsNaN(MaxY))
                           {
                               var maxValue = Math.Max(MaxLeft, MaxRight);
                               if (maxValue > MaxY)
                               {
                                   // Force charts at certain level if they passes +-50 range switch the level to +-100 to next level.
                                   MaxY = maxValue + 100 - (maxValue % 50);
                               }
                           }
                           if (!double.IsNaN(MinY))
                           {
                               var minValue = Math.Min(MinLeft, MinRight);
                               if (minValue < MinY)
                               {
                                   // Force charts at certain level if they passes +-50 range switch the level to +-100 to next level.
                                   MinY = minValue - 100 + (Math.Abs(minValue) % 50);
                               }
                           }
                        }
                });


                // Attachment type 1 counts as bar and frame attached. With no device selected the
                // state is unknown (null), which UpdateLiveMax handles as its own case.
                Task.Run(() =>
                {
                    bool? isBarAndFrameAttached = usbDeviceService?.SelectedDevice != null
                        ? usbDeviceService.SelectedDevice.AttachmentType == 1
                        : (bool?)null;
                    UpdateLiveMax(dataPoint.OutputList, isBarAndFrameAttached, oneForcePaddle);
                });
            }

            // Runs for every batch; TrainingMode_HandleDataChanged returns at once outside
            // training.
            Task.Run(() => TrainingMode_HandleDataChanged(dataOutputList));
        }

        /// <summary>
        /// Feeds a batch into the current exercise. During the ramp, PeekProgress decides when to
        /// advance, and nothing is stored. During training, MakeProgress updates progress, and the
        /// batch is stored as raw results only when it reports all stable. The method does nothing
        /// outside training, when the exercise is complete, or while traces are hidden.
        /// </summary>
        private void TrainingMode_HandleDataChanged(List<NordBordData> dataOutputList)
        {
            var c = groinBarTrainingContext.CurrentExerciseItem;
            if (!groinBarTrainingContext.IsTrainingMode || c?.IsCompleted == true || !groinBarTrainingContext.ShowForceTraceToCharts)
            {
                return;
            }

            // data is a deferred query, so PeekProgress or MakeProgress and AddRange each
            // enumerate it and each get freshly built records.
            var data = dataOutputList.Select(d =>
            {
                var rawData = new RawForceDataExtended
                {
                    InnerLeftForce = d.LeftInner,
                    InnerRightForce = d.RightInner,
                    LeftTorque = d.LeftLegTorque,
                    OuterLeftForce = d.LeftOuter,
                    OuterRightForce = d.RightOuter,
                    RightTorque = d.RightLegTorque,
                    Ticks = d.Ticks
                };
                return rawData;
            });

            // In the ramp state, recording starts only once the exercise reports enough progress;
            // at that point the context advances without the finishing flag that FinishTest
            // passes.
            if (groinBarTrainingContext.CurrentTrainingState == TrainingStates.Ramp)
            {
                if (!groinBarTrainingContext.CurrentExerciseItem.PeekProgress(data, groinBarTrainingContext.Frequency))
                {
                    return;
                }
                groinBarTrainingContext.ProceedToNextExercise(false);
            }
            else if (groinBarTrainingContext.CurrentTrainingState == TrainingStates.Training)
            {
                // A training batch is neither judged nor stored while RecordForceTrace is off.
                if (!groinBarTrainingContext.RecordForceTrace) { return; }
                bool allStable = groinBarTrainingContext.CurrentExerciseItem.MakeProgress(data, groinBarTrainingContext.Frequency);
                if (allStable)
                {
                    groinBarTrainingContext.RawResultsForFourInputs.AddRange(data);
                }
            }
        }

        /// <summary>
        /// Records a completed left repetition. The last entry of the logger's list is stored with
        /// its left value and tick, into the adduction results for a dyno test and the abduction
        /// results otherwise, and then its RFD is computed for the matching paddle. The handler
        /// ignores the event when outer paddles are not recorded and the type is not dyno.
        /// </summary>
        private void LeftRepetitionChanged_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordOuterPaddles && !groinBarTrainingContext.IsDynoTestType)
            {
                return; // Ignore Negotiator
            }
            // A one-force test whose paddle is on the right side ignores left repetitions.
            if (isOneForce && !(oneForcePaddle.HasFlag(PaddleSide.OuterLeft) || oneForcePaddle.HasFlag(PaddleSide.InnerLeft))) { return; }

            var repList = ((RepsLists)e).RepsList;
            var rep = repList?.LastOrDefault();
            if (rep != null)
            {
                var item = new Force(rep.Left, rep.Id.ToString(), true, true, null) { Ticks = rep.RepetitionData?.Ticks ?? 0 };
                if (IsDynoTest.Value)
                {
                    groinBarTrainingContext.RepLeftAdductionResults.Add(item);
                }
                else
                {
                    groinBarTrainingContext.RepLeftAbductionResults.Add(item);
                }
                CalculateRFD(IsDynoTest.Value ? PaddleSide.InnerLeft : PaddleSide.OuterLeft);
            }
        }

        /// <summary>
        /// Right-hand twin of LeftRepetitionChanged_EventHandler, using rep.Right and the right
        /// result lists.
        /// </summary>
        private void RightRepetitionChanged_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordOuterPaddles && !groinBarTrainingContext.IsDynoTestType)
            {
                return; // Ignore Negotiator
            }
            if (isOneForce && !(oneForcePaddle.HasFlag(PaddleSide.OuterRight) || oneForcePaddle.HasFlag(PaddleSide.InnerRight))) { return; }

            var repList = ((RepsLists)e).RepsList;
            var rep = repList?.LastOrDefault();
            if (rep != null)
            {
                var item = new Force(rep.Right, rep.Id.ToString(), true, true, null) { Ticks = rep.RepetitionData?.Ticks ?? 0 };
                if (IsDynoTest.Value)
                {
                    groinBarTrainingContext.RepRightAdductionResults.Add(item);
                }
                else
                {
                    groinBarTrainingContext.RepRightAbductionResults.Add(item);
                }
                CalculateRFD(IsDynoTest.Value ? PaddleSide.InnerRight : PaddleSide.OuterRight);
            }
        }

        /// <summary>
        /// Records a completed left squeeze repetition, always into the adduction results. The left
        /// value is stored negated, so a reading of -320 is stored as 320. The handler requires
        /// inner paddles to be recordable and, in one-force mode, the inner-left paddle.
        /// </summary>
        private void LeftRepetitionSqueezeChanged_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordInnerPaddles)
            {
                return; // Ignore Isometric and Squeeze
            }
            if (isOneForce && !oneForcePaddle.HasFlag(PaddleSide.InnerLeft)) { return; }

            var rep = ((RepsLists)e).RepsList.LastOrDefault();
            if (rep != null)
            {
                var item = new Force(-rep.Left, rep.Id.ToString(), true, true, null) { Ticks = rep.RepetitionData?.Ticks ?? 0 };
                groinBarTrainingContext.RepLeftAdductionResults.Add(item);
                CalculateRFD(PaddleSide.InnerLeft);
            }
        }

        /// <summary>
        /// Right-hand twin of LeftRepetitionSqueezeChanged_EventHandler: it negates rep.Right and
        /// requires the inner-right paddle in one-force mode.
        /// </summary>
        private void RightRepetitionSqueezeChanged_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordInnerPaddles)
            {
                return; // Ignore Isometric and Squeeze
            }
            if (isOneForce && !oneForcePaddle.HasFlag(PaddleSide.InnerRight)) { return; }

            var rep = ((RepsLists)e).RepsList.LastOrDefault();
            if (rep != null)
            {
                var item = new Force(-rep.Right, rep.Id.ToString(), true, true, null) { Ticks = rep.RepetitionData?.Ticks ?? 0 };
                groinBarTrainingContext.RepRightAdductionResults.Add(item);
                CalculateRFD(PaddleSide.InnerRight);
            }
        }

        /// <summary>
        /// Mirrors the logger's running repetition number into the context count. Abduction counts
        /// follow outer-paddle recording, and adduction counts in the squeeze handlers follow
        /// inner-paddle recording.
        /// </summary>
        private void LeftRepetitionStarted_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordOuterPaddles)
            {
                return; // Ignore Negotiator
            }

            int repCount = ((Repetitions)e).RepetitionNumber;
            groinBarTrainingContext.RepLeftAbductionCount = repCount;
        }

        private void RightRepetitionStarted_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordOuterPaddles)
            {
                return; // Ignore Negotiator
            }

            int repCount = ((Repetitions)e).RepetitionNumber;
            groinBarTrainingContext.RepRightAbductionCount = repCount;
        }

        /// <summary>
        /// Same as the started handlers above, for the left squeeze count, gated by inner-paddle
        /// recording.
        /// </summary>
        private void LeftRepetitionSqueezeStarted_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordInnerPaddles)
            {
                return; // Ignore Isometric and Squeeze
            }
            int repCount = ((Repetitions)e).RepetitionNumber;
            groinBarTrainingContext.RepLeftAdductionCount = repCount;
        }

        private void RightRepetitionSqueezeStarted_EventHandler(object sender, EventArgs e)
        {
            if (!CanRecordInnerPaddles)
            {
                return; // Ignore Isometric and Squeeze
            }
            int repCount = ((Repetitions)e).RepetitionNumber;
            groinBarTrainingContext.RepRightAdductionCount = repCount;
        }

        /// <summary>
        /// Formats a sample index as elapsed time, using xFormatModifier milliseconds per sample.
        /// With a modifier of 20, index 150 becomes 3 seconds. The text comes from the aliased
        /// TimeSpanExtension using the resource culture.
        /// </summary>
        private string XFormat(double value)
        {
            return vc.ToString(TimeSpan.FromMilliseconds(value * xFormatModifier), Resources.Culture, true, false, false);
        }

        /// <summary>
        /// Redraws only while selection is enabled, that is, when no test is running. Added items
        /// replace the charted data; DrawChartsFromModel clears first, so only the added batch is
        /// shown. A reset or a removal clears the traces, min/max values and view.
        /// </summary>
        private void RawResultsCollectionChanged_Handler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!groinBarTrainingContext.IsSelectionEnabled)
            {
                return;
            }

            if (e.NewItems != null)
            {
                var data = e.NewItems.Cast<RawForceDataExtended>();
                Log.Information($"{nameof(RawResultsCollectionChanged_Handler)}: Draw Charts from Model");
                DrawChartsFromModel(data);
            }
            if (e.Action == NotifyCollectionChangedAction.Reset || e.OldItems != null)
            {
                ClearCharts(true, groinBarTrainingContext.IsTrainingMode ? ViewState.ResetDefaultX : ViewState.Default);
            }
        }

        /// <summary>
        /// Reacts to each training-state change. Training adds a ProgramStart marker at the current
        /// sample count unless trimming has begun, and starts recording if needed. StartClosed and
        /// Skip clear the traces and pause, ProgramStart zooms to the exercise target, and Ramp
        /// starts recording. ProgramStartNext clears everything but the view, RestRep clears only
        /// the traces, and Finished adds a marker and publishes FinishTestEvent.
        /// </summary>
        private void TrainingState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (TrainingState.Value)
            {
                case TrainingStates.Training:
                    if (!UpdateAxisView)
                    {
                        try
                        {
                            // Errors while adding the marker are swallowed, so a failed marker
                            // cannot stop recording from starting below.
                            TrainingStateSections
                                .Add(new AxisSection
                                {
                                    Value = RightForceValues.Count,
                                    ToolTip = TrainingStates.ProgramStart.GetEnumDescription(),
                                    Stroke = Brushes.Gray,
                                    StrokeDashArray = StrokeDashArray,
                                });
                        }
                        catch (Exception) { }
                    }
                    if (!groinBarTrainingContext.IsTestRunning)
                    {
                        StartTest();
                    }
                    break;
                case TrainingStates.StartClosed:
                case TrainingStates.Skip:
                    ZeroCharts(false);
                    PauseTest();
                    break;
                case TrainingStates.ProgramStart:
                    UpdateTrainingTargetZoomView(groinBarTrainingContext.CurrentExerciseItem, groinBarTrainingContext.ZoomBoundRate);
                    ResetView(ViewState.ResetDefaultX);
                    break;
                case TrainingStates.Ramp:
                    if (!groinBarTrainingContext.IsTestRunning)
                    {
                        StartTest();
                    }
                    break;
                case TrainingStates.ProgramStartNext:
                    ClearCharts(true);
                    break;
                case TrainingStates.RestRep:
                    ZeroCharts(false);
                    break;
                case TrainingStates.Finished:
                    TrainingStateSections.Add(new AxisSection
                    {
                        Value = RightForceValues.Count,
                        ToolTip = TrainingStates.Finished.GetEnumDescription(),
                        Stroke = Brushes.Gray,
                        StrokeDashArray = StrokeDashArray,
                    });
                    eventAggregator.GetEvent<FinishTestEvent>().Publish();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rescales X to 15 s of samples at the new rate and sets the label modifier; 1000 / 100 Hz
        /// gives 10 ms per sample. The fallback of 20 applies only when there is no training
        /// context.
        /// </summary>
        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustMaxXAxis();
            xFormatModifier = groinBarTrainingContext != null ? 1000d / Frequency.Value : 20;
        }

        /// <summary>
        /// A change of mode re-runs the X-axis span calculation for the mode's default span.
        /// </summary>
        private void IsTrainingMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustMaxXAxis();
        }

        /// <summary>
        /// Attaches all nine logger handlers. Each call must be paired with UnsetEventHandlers,
        /// since attaching the same handler twice would deliver every sample twice.
        /// </summary>
        private void SetEventHandlers()
        {
            dataLogger.DataReceived += DataReceived_EventHandler;
            dataLogger.LeftRepetitionChanged += LeftRepetitionChanged_EventHandler;
            dataLogger.LeftRepetitionStarted += LeftRepetitionStarted_EventHandler;
            dataLogger.RightRepetitionChanged += RightRepetitionChanged_EventHandler;
            dataLogger.RightRepetitionStarted += RightRepetitionStarted_EventHandler;
            dataLogger.LeftRepetitionSqueezeChanged += LeftRepetitionSqueezeChanged_EventHandler;
            dataLogger.LeftRepetitionSqueezeStarted += LeftRepetitionSqueezeStarted_EventHandler;
            dataLogger.RightRepetitionSqueezeChanged += RightRepetitionSqueezeChanged_EventHandler;
            dataLogger.RightRepetitionSqueezeStarted += RightRepetitionSqueezeStarted_EventHandler;
        }

        /// <summary>
        /// Detaches exactly the handlers SetEventHandlers attached; removing one that is not
        /// attached has no effect.
        /// </summary>
        private void UnsetEventHandlers()
        {
            dataLogger.DataReceived -= DataReceived_EventHandler;
            dataLogger.LeftRepetitionChanged -= LeftRepetitionChanged_EventHandler;
            dataLogger.LeftRepetitionStarted -= LeftRepetitionStarted_EventHandler;
            dataLogger.RightRepetitionChanged -= RightRepetitionChanged_EventHandler;
            dataLogger.RightRepetitionStarted -= RightRepetitionStarted_EventHandler;
            dataLogger.LeftRepetitionSqueezeChanged -= LeftRepetitionSqueezeChanged_EventHandler;
            dataLogger.LeftRepetitionSqueezeStarted -= LeftRepetitionSqueezeStarted_EventHandler;
            dataLogger.RightRepetitionSqueezeChanged -= RightRepetitionSqueezeChanged_EventHandler;
            dataLogger.RightRepetitionSqueezeStarted -= RightRepetitionSqueezeStarted_EventHandler;
        }

        /// <summary>
        /// Starts a worker loop that sleeps for the interval and then calls
        /// dataLogger.KeepTestAlive until the token is cancelled. Cancellation is checked only
        /// after each sleep, so after PauseTest the loop ends at its next wake-up without another
        /// keep-alive call. The token given to Task.Run only prevents the loop from starting if it
        /// is already cancelled.
        /// </summary>
        private void KeepTestAlive(CancellationToken cancellationToken, TimeSpan? timespan = default)
        {
            if (!timespan.HasValue)
            {
                timespan = KeepTestAliveDefaultTimeSpan;
            }
            Task.Run(() =>
            {
                while (true)
                {
                    Thread.Sleep(timespan.Value);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    dataLogger.KeepTestAlive();
                    Log.Information("KeepTestAlive: For another 3 minutes");
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Requests all four paddle series to be visible, used at each start and after a training
        /// redraw.
        /// </summary>
        private void ShowAllForceTraces()
        {
            eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>()
                .Publish(new ChartsSeriesVisibilityEventArgument
                {
                    IsInnerLeftVisible = true,
                    IsInnerRightVisible = true,
                    IsOuterLeftVisible = true,
                    IsOuterRightVisible = true
                });
        }

        /// <summary>
        /// Recomputes trace visibility for the active test type: the current exercise's type in
        /// training, the selected type otherwise. It also sets isOneForce and oneForcePaddle for
        /// the data handlers. Each paddle trace is told whether its paddles are supported and gets
        /// false as its last argument when its bit (1, 2, 4 or 8) of oneForcePaddle is clear, null
        /// otherwise. The resulting visibilities are then published to the chart.
        /// </summary>
        private void ReEvaluateForceTraceVisibility(object sender, PropertyChangedEventArgs e)
        {
            var isTrainingMode = IsTrainingMode.Value;
            var testType = isTrainingMode ? TrainingTestType.Value : TestType.Value;
            isOneForce = testType.IsOneForce(out oneForcePaddle);
            // Inner support is null when no type is active; otherwise it is true for types with
            // active inner paddles or dyno types.
            bool? supportsInnerTrace = testType != null ? testType.InnerPaddlesAreActive || testType.IsDynoTestType() : (bool?)null;
            var supportsOuterTrace = testType?.OuterPaddlesAreActive;

            InnerLeftForces.Reevaluate(isOneForce, supportsInnerTrace, supportsInnerTrace, InnerLeftDescription.Value, TrainingInnerLeftDescription.Value, isTrainingMode, ((int)oneForcePaddle & 1) == 0 ? false : (bool?)null);
            InnerRightForces.Reevaluate(isOneForce, supportsInnerTrace, supportsInnerTrace, InnerRightDescription.Value, TrainingInnerRightDescription.Value, isTrainingMode, ((int)oneForcePaddle & 2) == 0 ? false : (bool?)null);
            
            RaisePropertyChanged(nameof(InnerLeftForces));
            RaisePropertyChanged(nameof(InnerRightForces));

            OuterLeftForces.Reevaluate(isOneForce, supportsOuterTrace, supportsOuterTrace, OuterLeftDescription.Value, TrainingOuterLeftDescription.Value, isTrainingMode, ((int)oneForcePaddle & 4) == 0 ? false : (bool?)null);
            OuterRightForces.Reevaluate(isOneForce, supportsOuterTrace, supportsOuterTrace, OuterRightDescription.Value, TrainingOuterRightDescription.Value, isTrainingMode, ((int)oneForcePaddle & 8) == 0 ? false : (bool?)null);

            RaisePropertyChanged(nameof(OuterLeftForces));
            RaisePropertyChanged(nameof(OuterRightForces));

            eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>()
                .Publish(new ChartsSeriesVisibilityEventArgument
                {
                    IsInnerLeftVisible = innerLeftForces.IsVisible,
                    IsInnerRightVisible = innerRightForces.IsVisible,
                    IsOuterLeftVisible = outerLeftForces.IsVisible,
                    IsOuterRightVisible = outerRightForces.IsVisible
                });

            RaisePropertyChanged(nameof(IsInnerLeftVisible));
            RaisePropertyChanged(nameof(IsInnerRightVisible));
            RaisePropertyChanged(nameof(IsOuterLeftVisible));
            RaisePropertyChanged(nameof(IsOuterRightVisible));
        }

        /// <summary>
        /// Redraws the four traces from raw results, by default the context's whole collection. It
        /// adds a Finished marker at the end, fits the view and widens the per-side extremes on a
        /// worker task.
        /// </summary>
        private void DrawChartsFromModel(IEnumerable<RawForceDataExtended> data = null)
        {
            data = data ?? groinBarTrainingContext.RawResultsForFourInputs;
            LeftForceValues.Clear();
            RightForceValues.Clear();
            LeftForce2Values.Clear();
            RightForce2Values.Clear();

            // Null or empty input leaves the traces cleared and the view unchanged.
            if (!(data?.Any() ?? false)) { return; }

            var leftForceValues = data.Select(fs => fs.InnerLeftForce);
            var rightForceValues = data.Select(fs => fs.InnerRightForce);
            var leftForce2Values = data.Select(fs => fs.OuterLeftForce);
            var rightForce2Values = data.Select(fs => fs.OuterRightForce);


            // A channel whose values are all zero is not drawn, so unused paddles do not show a
            // flat line.
            if (!leftForceValues.All(f => f == 0))
            {
                LeftForceValues.AddRange(leftForceValues);
            }
            if (!rightForceValues.All(f => f == 0))
            {
                RightForceValues.AddRange(rightForceValues);
            }
            if (!leftForce2Values.All(f => f == 0))
            {
                LeftForce2Values.AddRange(leftForce2Values);
            }
            if (!rightForce2Values.All(f => f == 0))
            {
                RightForce2Values.AddRange(rightForce2Values);
            }

            // The marker is added on the UI thread through the dispatcher, because this method can
            // be reached from a collection-changed event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                TrainingStateSections.Add(new AxisSection
                {
                    Value = RightForceValues.Count,
                    ToolTip = TrainingStates.Finished.GetEnumDescription(),
                    Stroke = Brushes.Gray,
                    StrokeDashArray = StrokeDashArray,
                });
            });

            ResetView(ViewState.ShowAllPlusMargin);
            // The extremes are only widened from their current values, not reset first, and the
            // update runs after ResetView has already returned.
            Task.Run(() =>
            {
                foreach (var fs in data)
                {
                    if (MaxLeft < fs.InnerLeftForce)
                    {
                        MaxLeft = fs.InnerLeftForce;
                    }

                    if (MaxLeft < fs.OuterLeftForce)
                    {
                        MaxLeft = fs.OuterLeftForce;
                    }

                    if (MaxRight < fs.InnerRightForce)
                    {
                        MaxRight = fs.InnerRightForce;
                    }

                    if (MaxRight < fs.OuterRightForce)
                    {
                        MaxRight = fs.OuterRightForce;
                    }

                    if (MinLeft > fs.InnerLeftForce)
                    {
                        MinLeft = fs.InnerLeftForce;
                    }

                    if (MinLeft > fs.OuterLeftForce)
                    {
                        MinLeft = fs.OuterLeftForce;
                    }

                    if (MinRight > fs.InnerRightForce)
                    {
                        MinRight = fs.InnerRightForce;
                    }

                    if (MinRight > fs.OuterRightForce)
                    {
                        MinRight = fs.OuterRightForce;
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds the charts for a finished training program by appending every repetition's raw
        /// data, exercise by exercise, and adding a Finished marker after each repetition at the
        /// right-inner trace length. It logs a warning and draws nothing when no repetition holds
        /// any samples.
        /// </summary>
        private void DrawTrainingChartsFromModel()
        {
            if (groinBarTrainingContext?.SelectedTrainingProgram?.Exercises?.Any(e => e?.ExerciseProgress?.RepetitionProgresses?.Any(r => r?.RawForceData?.Any() ?? false) ?? false) != true)
            {
                Log.Warning($"{nameof(DrawTrainingChartsFromModel)} Error: No force trace Data available to draw.");
                return;
            }

            LeftForceValues.Clear();
            RightForceValues.Clear();
            LeftForce2Values.Clear();
            RightForce2Values.Clear();

            foreach (var exercise in groinBarTrainingContext.SelectedTrainingProgram.Exercises)
            {
                if (exercise?.ExerciseProgress?.RepetitionProgresses == null) { continue; }
                foreach (var rep in exercise.ExerciseProgress.RepetitionProgresses)
                {
                    // Repetitions without raw data are skipped, and all-zero channels are skipped
                    // per repetition, so the four traces can end up with different lengths.
                    if (rep?.RawForceData == null) { continue; }
                    var data = rep.RawForceData;
                    var leftForceValues = data.Select(fs => fs.InnerLeftForce);
                    var rightForceValues = data.Select(fs => fs.InnerRightForce);
                    var leftForce2Values = data.Select(fs => fs.OuterLeftForce);
                    var rightForce2Values = data.Select(fs => fs.OuterRightForce);

                    if (!leftForceValues.All(f => f == 0))
                    {
                        LeftForceValues.AddRange(leftForceValues);
                    }
                    if (!rightForceValues.All(f => f == 0))
                    {
                        RightForceValues.AddRange(rightForceValues);
                    }
                    if (!leftForce2Values.All(f => f == 0))
                    {
                        LeftForce2Values.AddRange(leftForce2Values);
                    }
                    if (!rightForce2Values.All(f => f == 0))
                    {
                        RightForce2Values.AddRange(rightForce2Values);
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TrainingStateSections.Add(new AxisSection
                        {
                            Value = RightForceValues.Count,
                            ToolTip = TrainingStates.Finished.GetEnumDescription(),
                            Stroke = Brushes.Gray,
                            StrokeDashArray = StrokeDashArray,
                        });
                    });

                    Task.Run(() =>
                    {
                        foreach (var fs in data)
                        {
                            if (MaxLeft < fs.InnerLeftForce)
                            {
                                MaxLeft = fs.InnerLeftForce;
                            }

                            if (MaxLeft < fs.OuterLeftForce)
                            {
                                MaxLeft = fs.OuterLeftForce;
                            }

                            if (MaxRight < fs.InnerRightForce)
                            {
                                MaxRight = fs.InnerRightForce;
                            }

                            if (MaxRight < fs.OuterRightForce)
                            {
                                MaxRight = fs.OuterRightForce;
                            }

                            if (MinLeft > fs.InnerLeftForce)
                            {
                                MinLeft = fs.InnerLeftForce;
                            }

                            if (MinLeft > fs.OuterLeftForce)
                            {
                                MinLeft = fs.OuterLeftForce;
                            }

                            if (MinRight > fs.InnerRightForce)
                            {
                                MinRight = fs.InnerRightForce;
                            }

                            if (MinRight > fs.OuterRightForce)
                            {
                                MinRight = fs.OuterRightForce;
                            }
                        }
                    });
                }
            }
            ResetView(ViewState.ShowAllPlusMargin);
            ShowAllForceTraces();
        }

        /// <summary>
        /// Clears all four traces and any state markers, and drops the scroll flag so markers can
        /// be added again. It optionally zeroes the per-side extremes and resets the view; with no
        /// view state the axes stay as they are.
        /// </summary>
        private void ClearCharts(bool clearMinMaxValues = true, ViewState? resetView = default)
        {
            Log.Debug($"{nameof(ClearCharts)}({nameof(clearMinMaxValues)}={clearMinMaxValues},{nameof(resetView)}={resetView})");
            LeftForceValues.Clear();
            RightForceValues.Clear();
            LeftForce2Values.Clear();
            RightForce2Values.Clear();
            UpdateAxisView = false;
            if (clearMinMaxValues)
            {
                MaxLeft = 0;
                MaxRight = 0;
                MinLeft = 0;
                MinRight = 0;
            }
            ClearTrainingStateSections();
            if (resetView.HasValue)
            {
                ResetView(resetView.Value);
            }
        }

        /// <summary>
        /// Zooms Y around the exercise's target band. The margin is the zoom rate times ForceGoal,
        /// with a default rate of 0.2. For example, TargetLow 200, TargetHigh 300 and ForceGoal 250
        /// give a margin of 50, so Y runs from 150 to 350. Targets are truncated to whole numbers,
        /// and a missing target counts as 0.
        /// </summary>
        private void UpdateTrainingTargetZoomView(ExerciseItem exerciseItem, double? zoomBoundRate = default)
        {
            TargetLowerBound = exerciseItem?.TargetLow == null ? 0 : (int)exerciseItem.TargetLow;
            TargetUpperBound = exerciseItem?.TargetHigh == null ? 0 : (int)exerciseItem.TargetHigh;

            double zoomRate = zoomBoundRate ?? 0.2;
            var margin = zoomRate * exerciseItem.ForceGoal;
            MaxY = TargetUpperBound + margin;
            MinY = TargetLowerBound - margin;
        }

        /// <summary>
        /// Sets the axis limits for a named view. NaN hands a limit to the chart's auto-fit. Only
        /// Default and ResetDefaultX clear UpdateAxisView.
        /// </summary>
        private void ResetView(ViewState viewState)
        {
            Log.Information($"{nameof(ResetView)}: Reset View to [{viewState}].");
            switch (viewState)
            {
                case ViewState.ShowAll:
                    MaxX = double.NaN;
                    MinX = 0;
                    MaxY = double.NaN;
                    MinY = double.NaN;
                    break;
                case ViewState.ShowAllPlusMargin:
                    // The X range is the longest of the four traces plus one second of samples.
                    // For example, 1200 points at 50 Hz give MaxX 1250, and Y is fitted
                    // automatically.
                    var left = LeftForceValues.Count;
                    var right = RightForceValues.Count;
                    var maxDataPoint = Math.Max(left, right);
                    var maxForce2DataPoint = Math.Max(LeftForce2Values.Count, RightForce2Values.Count);
                    var data = Math.Max(maxDataPoint, maxForce2DataPoint);
                    var frequency = groinBarTrainingContext.Frequency; // Pad the next x is one second ahead
                    MaxX = data + frequency;
                    MinX = 0;
                    MaxY = double.NaN;
                    MinY = double.NaN;
                    break;
                // Once the right-inner trace reaches MaxX, the window slides. ViewRange is
                // captured once from the current range, MinX trails the newest point by that
                // range, and MaxX is left to auto-fit. Before that point, or when MaxX is NaN,
                // nothing changes.
                case ViewState.ToRecent:
                    if (!double.IsNaN(MaxX) &&
                        RightForceValues.Count >= MaxX)
                    {
                        if (ViewRange == 0)
                        {
                            ViewRange = MaxX - MinX;
                        }
                        MinX = RightForceValues.Count - ViewRange;
                        MaxX = double.NaN;
                    }
                    break;
                // Restores only the X range, keeping any Y zoom set for training.
                case ViewState.ResetDefaultX:
                    MaxX = maxXAxis;
                    MinX = 0;
                    UpdateAxisView = false;
                    break;
                case ViewState.Default:
                default:
                    MaxX = maxXAxis;
                    MinX = 0;
                    MaxY = MaxYAxis;
                    MinY = -MaxYAxis;
                    UpdateAxisView = false;
                    break;
            }
        }

        /// <summary>
        /// Sets the static default X span to the given seconds times the frequency and applies it.
        /// Both spans default to 15, so the branches differ only when a caller passes different
        /// values. For example, 15 s at 100 Hz gives 1500.
        /// </summary>
        private void AdjustMaxXAxis(int defaultTestSpan = 15, int defaultTrainingSpan = 15)
        {
            if (IsTrainingMode.Value)
            {
                maxXAxis = defaultTrainingSpan * Frequency.Value;
                Log.Information($"{nameof(AdjustMaxXAxis)}: Adjust max axis to: [{maxXAxis}]. {defaultTrainingSpan}s worth of time x {Frequency.Value}Hz.");
            }
            else
            {
                maxXAxis = defaultTestSpan * Frequency.Value;
                Log.Information($"{nameof(AdjustMaxXAxis)}: Adjust max axis to: [{maxXAxis}]. {defaultTestSpan}s worth of time x {Frequency.Value}Hz.");
            }
            MaxX = maxXAxis;
        }

        /// <summary>
        /// Shows the error on the Start button, opens the builder for the selected program in the
        /// left side bar and maximises that side bar.
        /// </summary>
        private void ShowErrorAndNavigateToTrainingProgramBuilder(string errorMessage)
        {
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Start, errorMessage, false, null));
            Log.Error($"{nameof(ShowErrorAndNavigateToTrainingProgramBuilder)} Error: {errorMessage}");
            var trainingProgram = groinBarTrainingContext.SelectedTrainingProgram;
            var parameter = new NavigationParameters { { "Id", trainingProgram.Id } };
            regionManager.RequestNavigate("LeftSideBarRegion", "TrainingProgramBuilderControl", parameter);
            eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument
            {
                IsLeftSideBarOpen = true,
                IsLeftSideBarMax = true
            });
        }

        /// <summary>
        /// Computes the RFD of the newest repetition for one paddle over the first 200 ms by
        /// default, only when the experimental setting is on. The repetition list and raw results
        /// are copied first, and the calculation runs on a worker task. The result is then written
        /// to the repetition at the recorded index.
        /// </summary>
        private async void CalculateRFD(PaddleSide paddleSide, int firstMilliSecond = 200)
        {
            if (!(experimentalContext?.IsCalculateRFD ?? false))
            {
                return; // RFD was not enabled don't need to calculate
            }
            ObservableCollection<Force> repResults = null;
            switch (paddleSide)
            {
                case PaddleSide.OuterLeft:
                    repResults = groinBarTrainingContext.RepLeftAbductionResults;
                    break;
                case PaddleSide.OuterRight:
                    repResults = groinBarTrainingContext.RepRightAbductionResults;
                    break;
                case PaddleSide.InnerLeft:
                    repResults = groinBarTrainingContext.RepLeftAdductionResults;
                    break;
                case PaddleSide.InnerRight:
                    repResults = groinBarTrainingContext.RepRightAdductionResults;
                    break;
                case PaddleSide.None:
                    //not handled
                    break;
            }
            // Returns when there is no list for the side (PaddleSide.None) or the list is empty.
            if (repResults == null || repResults.Count == 0)
            {
                return;
            }
            var repList = repResults.ToList();
            int repIndex = repList.Count - 1;
            var rawResults = groinBarTrainingContext.RawResultsForFourInputs?.ToList();
            if (!(rawResults?.Any() ?? false))
            {
                return; // Nothing being recorded
            }
            var rfd = await Task.Run(() => rawResults.CalculateRFD(paddleSide, repList, repIndex, groinBarTrainingContext.Frequency, firstMilliSecond));
            Log.Debug("{paddleSide} RFD is {RFD}", paddleSide, rfd);
            // The live list may have been cleared during the calculation, so the index is checked
            // against its current count before writing.
            if (repIndex < repResults.Count)
            {
                repResults[repIndex].RFD = rfd;
            }
        }

        /// <summary>
        /// Raises the context's live maxima for the side being tested, or for all four paddles when
        /// no single side applies. Values only ever increase. Change notification is raised
        /// explicitly after Left or Right is set on the shared objects, and only when something
        /// changed.
        /// </summary>
        private void UpdateLiveMax(IEnumerable<NordBordData> data, bool? isBarAndFrameAttached, PaddleSide? paddleSide = null)
        {
            if (data?.Any() != true)
            {
                return;
            }

            PaddleSide side = paddleSide ?? oneForcePaddle;

            switch (side)
            {
                case PaddleSide.InnerLeft:
                    Func<NordBordData, double> adductionLeftSelector = d => Math.Abs(d.LeftInner);
                    var maxAdductionLeft = data.Max(adductionLeftSelector);
                    if (groinBarTrainingContext.LiveMaxAdduction.Left < maxAdductionLeft)
                    {
                        groinBarTrainingContext.LiveMaxAdduction.Left = maxAdductionLeft;
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAdduction));
                    }
                    break;
                case PaddleSide.InnerRight:
                    Func<NordBordData, double> adductionRightSelector = d => Math.Abs(d.RightInner);
                    var maxAdductionRight = data.Max(adductionRightSelector);
                    if (groinBarTrainingContext.LiveMaxAdduction.Right < maxAdductionRight)
                    {
                        groinBarTrainingContext.LiveMaxAdduction.Right = maxAdductionRight;
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAdduction));
                    }
                    break;
                case PaddleSide.OuterLeft:
                    double maxAbductionLeft;
                    // An attached bar and frame reads abduction from the outer channel, a known
                    // detachment reads it from the inner channel, and an unknown state takes the
                    // larger of the two.
                    if (isBarAndFrameAttached.HasValue && isBarAndFrameAttached.Value)
                    {
                        maxAbductionLeft = data.Max(d => d.LeftOuter);
                    }
                    else if (isBarAndFrameAttached.HasValue && !isBarAndFrameAttached.Value)
                    {
                        maxAbductionLeft = data.Max(d => d.LeftInner);
                    }
                    else
                    {
                        maxAbductionLeft = Math.Max(data.Max(d => d.LeftInner), data.Max(d => d.LeftOuter));
                    }

                    if (groinBarTrainingContext.LiveMaxAbduction.Left < maxAbductionLeft)
                    {
                        groinBarTrainingContext.LiveMaxAbduction.Left = maxAbductionLeft;
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAbduction));
                    }
                    break;
                case PaddleSide.OuterRight:
                    double maxAbductionRight;
                    if (isBarAndFrameAttached.HasValue && isBarAndFrameAttached.Value)
                    {
                        maxAbductionRight = data.Max(d => d.RightOuter);
                    }
                    else if (isBarAndFrameAttached.HasValue && !isBarAndFrameAttached.Value)
                    {
                        maxAbductionRight = data.Max(d => d.RightInner);
                    }
                    else
                    {
                        maxAbductionRight = Math.Max(data.Max(d => d.RightInner), data.Max(d => d.RightOuter));
                    }

                    if (groinBarTrainingContext.LiveMaxAbduction.Right < maxAbductionRight)
                    {
                        groinBarTrainingContext.LiveMaxAbduction.Right = maxAbductionRight;
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAbduction));
                    }
                    break;
                default:
                    // Adduction uses the absolute inner values on both sides; abduction is taken
                    // from the outer channels only when the frame is known to be attached, and
                    // otherwise stays at a candidate of 0.
                    var maxInnerLeft = data.Max(d => Math.Abs(d.LeftInner));
                    var maxInnerRight = data.Max(d => Math.Abs(d.RightInner));
                    var maxOuterLeft = isBarAndFrameAttached.HasValue && isBarAndFrameAttached.Value ? data.Max(d => d.LeftOuter) : 0;
                    var maxOuterRight = isBarAndFrameAttached.HasValue && isBarAndFrameAttached.Value ? data.Max(d => d.RightOuter) : 0;

                    bool maxAdductionUpdated = false, maxAbductionUpdated = false;
                    if (groinBarTrainingContext.LiveMaxAdduction.Left < maxInnerLeft)
                    {
                        groinBarTrainingContext.LiveMaxAdduction.Left = maxInnerLeft;
                        maxAdductionUpdated = true;
                    }

                    if (groinBarTrainingContext.LiveMaxAdduction.Right < maxInnerRight)
                    {
                        groinBarTrainingContext.LiveMaxAdduction.Right = maxInnerRight;
                        maxAdductionUpdated = true;
                    }

                    if (groinBarTrainingContext.LiveMaxAbduction.Left < maxOuterLeft)
                    {
                        groinBarTrainingContext.LiveMaxAbduction.Left = maxOuterLeft;
                        maxAbductionUpdated = true;
                    }

                    if (groinBarTrainingContext.LiveMaxAbduction.Right < maxOuterRight)
                    {
                        groinBarTrainingContext.LiveMaxAbduction.Right = maxOuterRight;
                        maxAbductionUpdated = true;
                    }

                    if (maxAdductionUpdated)
                    {
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAdduction));
                    }

                    if (maxAbductionUpdated)
                    {
                        groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTrainingContext.LiveMaxAbduction));
                    }

                    break;
            }
        }

        /// <summary>
        /// Empties the state markers on the UI thread. If the collection is missing or clearing
        /// throws, a new empty collection is assigned instead, so later Add calls have a target.
        /// </summary>
        private void ClearTrainingStateSections()
        {
            Log.Debug($"{nameof(ClearTrainingStateSections)}()");
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (TrainingStateSections != null)
                    {
                        if (TrainingStateSections.Count != 0)
                        {
                            TrainingStateSections.Clear();
                        }
                    }
                    else
                    {
                        TrainingStateSections = new SectionsCollection();
                    }
                }
                catch (NullReferenceException)
                {
                    TrainingStateSections = new SectionsCollection();
                }
                catch (Exception e)
                {
                    Log.Debug(e, $"{nameof(ClearTrainingStateSections)}()");
                    TrainingStateSections = new SectionsCollection();
                }
            });
        }
        #endregion Private Methods

        /// <summary>
        /// Named axis layouts applied by ResetView: default fixed ranges, scrolling to recent
        /// samples, full auto-fit, fit-all with one second of X padding, and X-only reset.
        /// </summary>
        private enum ViewState
        {
            Default,
            ToRecent,
            ShowAll,
            ShowAllPlusMargin,
            ResetDefaultX
        }
    }
}
