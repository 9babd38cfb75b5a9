/*
 * Drives the live left and right force charts for a NordBord test or training session and controls
 * data logging for it. Commands, or TestButtonEvent messages routed to them, start, pause,
 * discard, zero and finish a session. StartTest configures the data logger from the selected USB
 * device and attaches handlers that push each sample batch into the chart series, the shared test
 * context and the running maxima. Most session state lives in the injected training context, which
 * is cast to NordBordTestContext throughout, and its reactive properties feed back here to size
 * the axes, relabel traces and react to training-state transitions. Each StartTest must be paired
 * with a PauseTest, which detaches the handlers and stops the keep-alive loop.
 */
using LiveCharts;
using LiveCharts.Events;
using LiveCharts.Geared;
using LiveCharts.Wpf;
using MahApps.Metro.Controls.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;
using TrainingStates = Prirarel.RalriVex.Core.Models.Enums.TrainingState;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    /// <summary>
    /// Prism bindable view model. Data-logger events, context notifications and several Task.Run
    /// blocks all write to its chart series, maxima and section markers, so these may be written
    /// from more than one thread.
    /// </summary>
    class ChartsControlViewModel : BindableBase
    {
        #region Fields

        /// <summary>
        /// Axis layouts applied by ResetView; each member sets a different mix of MaxX, MinX, MaxY
        /// and UpdateAxisView.
        /// </summary>
        private enum ViewState
        {
            /// <summary>
            /// Fixed window from 0 to maxXAxis, with the Y ceiling back at MaxYAxis.
            /// </summary>
            Default,
            /// <summary>
            /// Scrolls the window so it ends at the newest sample while keeping its width.
            /// </summary>
            ToRecent,
            /// <summary>
            /// Lets the chart size both axes itself by setting the limits to NaN.
            /// </summary>
            ShowAll,
            /// <summary>
            /// Fits X to every sample plus one second's worth of samples at the current frequency,
            /// and lets Y size itself.
            /// </summary>
            ShowAllPlusMargin,
            /// <summary>
            /// Resets only the X window and leaves MaxY as it is, for example at a training target
            /// zoom.
            /// </summary>
            ResetDefaultX,
        }

        /// <summary>
        /// Y ceiling that ViewState.Default restores; in test mode the live data path raises MaxY
        /// past it when a peak exceeds it.
        /// </summary>
        private const double MaxYAxis = 600d;
        /// <summary>
        /// These injected services stay null when only the parameterless constructor runs.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private readonly IDataLogger dataLogger;
        private readonly IUSBDeviceService usbDeviceService;
        private readonly AthleteContext userAthleteContext;
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly NordBordTestHistoryContext testHistoryContext;
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Fraction of MaxX at which live data starts dropping its oldest samples; see
        /// DataReceived_EventHandler.
        /// </summary>
        private static readonly double ThresholdToIncreaseMaxX = 0.95;
        /// <summary>
        /// Static, so every instance shares it. AdjustMaxXAxis replaces the 1500 start value with
        /// span seconds × Frequency, and ResetView copies it into MaxX.
        /// </summary>
        private static double maxXAxis = 1500;
        /// <summary>
        /// Dash pattern shared by every gray section marker drawn on the chart.
        /// </summary>
        private static readonly System.Windows.Media.DoubleCollection StrokeDashArray = new System.Windows.Media.DoubleCollection { 2, 2 };
        /// <summary>
        /// Interval between KeepTestAlive pings while a session runs: 2 minutes 30 seconds.
        /// </summary>
        private static readonly System.TimeSpan KeepTestAliveDefaultTimeSpan = new System.TimeSpan(0, 2, 30);

        /// <summary>
        /// Low-quality geared series behind the chart. Live data appends to them, and the drawing
        /// helpers clear and refill them.
        /// </summary>
        private GearedValues<double> leftForceValues;
        private GearedValues<double> rightForceValues;
        /// <summary>
        /// Vertical markers whose Value is a sample index into the series, so they only line up
        /// while no samples have been dropped from the front.
        /// </summary>
        private SectionsCollection trainingStateSections;
        private double maxY;
        private double maxX;
        private double minX;
        private double viewRange;
        private double maxLeft;
        private double maxRight;
        private int targetUpperBound;
        private int targetLowerBound;
        /// <summary>
        /// Becomes true once live data starts dropping old samples. While it is true,
        /// Training-state markers are not added, because their indices would no longer match the
        /// series.
        /// </summary>
        private bool updateAxisView;
        private Func<double, string> scrollerXFormatter;
        private bool showXLabel;
        /// <summary>
        /// Milliseconds per sample, used by the X formatters. Frequency_PropertyChanged sets it to
        /// 1000 / Frequency, so 50 Hz gives 20.
        /// </summary>
        private double xFormatModifier;
        private double axisUnit;
        /// <summary>
        /// Cancels the KeepTestAlive loop. StartTest creates a new source each time, and PauseTest
        /// cancels it.
        /// </summary>
        private CancellationTokenSource resumeTokenSource;
        /// <summary>
        /// Legend entries for the live traces. Their IsVisible flag and descriptions are changed in
        /// place, so the setters do not notify and each change is followed by an explicit
        /// RaisePropertyChanged.
        /// </summary>
        private ForceTraceViewModel leftForces;
        private ForceTraceViewModel rightForces;

        #endregion

        /// <summary>
        /// Set to the context's sample frequency at construction and again on every StartTest.
        /// </summary>
        public double AxisUnit
        {
            get
            {
                return axisUnit;
            }
            set
            {
                SetProperty(ref axisUnit, value);
            }
        }

        public Func<double, string> YFormatter { get; private set; }

        /// <summary>
        /// Starts as value × 0.02 followed by the seconds label; the injecting constructor replaces
        /// it with XFormat.
        /// </summary>
        public Func<double, string> XFormatter { get; private set; }

        /// <summary>
        /// Bound to the scroller axis; UpdateScrollerXFormat swaps in other formatters for very
        /// short or very long ranges.
        /// </summary>
        public Func<double, string> ScrollerXFormatter
        {
            get
            {
                return scrollerXFormatter;
            }
            private set
            {
                SetProperty(ref scrollerXFormatter, value);
            }
        }

        public GearedValues<double> LeftForceValues
        {
            get
            {
                return leftForceValues;
            }
            set
            {
                SetProperty(ref leftForceValues, value);
            }
        }

        public GearedValues<double> RightForceValues
        {
            get
            {
                return rightForceValues;
            }
            set
            {
                SetProperty(ref rightForceValues, value);
            }
        }

        public ForceTraceViewModel LeftForces
        {
            get { return leftForces; }
            private set
            {

                SetProperty(ref leftForces, value);
            }
        }
        public ForceTraceViewModel RightForces
        {
            get { return rightForces; }
            private set
            {
                SetProperty(ref rightForces, value);
            }
        }
        /// <summary>
        /// Legend entries in fixed order: left, right, repetition target, max left, max right. Only
        /// the first two pass CanToggleShowHideForceTrace.
        /// </summary>
        public List<ForceTraceViewModel> ForceTraces { get; }

        /// <summary>
        /// Y ceiling. NaN means the chart sizes Y itself, and it also turns off the live test-mode
        /// rescale in DataReceived_EventHandler.
        /// </summary>
        public double MaxY
        {
            get
            {
                return maxY;
            }
            set
            {
                SetProperty(ref maxY, value);
            }
        }
        
        /// <summary>
        /// Upper X limit as a sample index; NaN lets the chart size X itself, as the ToRecent and
        /// ShowAll layouts do.
        /// </summary>
        public double MaxX
        {
            get
            {
                return maxX;
            }
            set
            {
                SetProperty(ref maxX, value);
            }
        }

        public double MinX
        {
            get
            {
                return minX;
            }
            set
            {
                SetProperty(ref minX, value);
            }
        }

        /// <summary>
        /// Width of the visible X window. The obsolete range handler sets it, and
        /// ResetView(ToRecent) derives it when it is still 0.
        /// </summary>
        public double ViewRange
        {
            get
            {
                return viewRange;
            }
            set
            {
                SetProperty(ref viewRange, value);
            }
        }

        /// <summary>
        /// Highest left force seen in the session. It only rises, except when discard, a new test
        /// or ClearCharts(true) resets it to 0.
        /// </summary>
        public double MaxLeft
        {
            get
            {
                return maxLeft;
            }
            set
            {
                SetProperty(ref maxLeft, value);
            }
        }

        public double MaxRight
        {
            get
            {
                return maxRight;
            }
            set
            {
                SetProperty(ref maxRight, value);
            }
        }

        /// <summary>
        /// Repetition threshold: 0 in training mode; otherwise the context's RepThreshold, or 150
        /// when that is null.
        /// </summary>
        public ReactiveProperty<int> RepTarget { get; private set; }

        /// <summary>
        /// Target band taken from the current exercise's TargetHigh and TargetLow when the state
        /// becomes RestRep.
        /// </summary>
        public int TargetUpperBound
        {
            get
            {
                return targetUpperBound;
            }
            set
            {
                SetProperty(ref targetUpperBound, value);
            }
        }

        public int TargetLowerBound
        {
            get
            {
                return targetLowerBound;
            }
            set
            {
                SetProperty(ref targetLowerBound, value);
            }
        }

        public ReadOnlyReactiveProperty<ExerciseItem> ExerciseItem { get; }

        public ReadOnlyReactiveProperty<bool> IsLeftVisible { get; }

        public ReadOnlyReactiveProperty<bool> IsRightVisible { get; }

        public ReactiveProperty<bool> IsTestRunning { get; }

        public ReadOnlyReactiveProperty<bool> IsTrainingMode { get; private set; }

        public ReadOnlyReactiveProperty<TestTypeItem> TestType { get; private set; }

        /// <summary>
        /// The current exercise's own test type, resolved against the context's list of test types.
        /// </summary>
        public ReadOnlyReactiveProperty<TestTypeItem> TrainingTestType { get; private set; }

        public ReadOnlyReactiveProperty<string> LeftDescription { get; }
        public ReadOnlyReactiveProperty<string> RightDescription { get; }
        public ReadOnlyReactiveProperty<string> TrainingLeftDescription { get; }
        public ReadOnlyReactiveProperty<string> TrainingRightDescription { get; }

        public SectionsCollection TrainingStateSections
        {
            get
            {
                return trainingStateSections;
            }
            set
            {
                SetProperty(ref trainingStateSections, value);
            }
        }

        /// <summary>
        /// Set true on the first trim of live data, and false on every clear and on the Default and
        /// ResetDefaultX layouts.
        /// </summary>
        public bool UpdateAxisView
        {
            get
            {
                return updateAxisView;
            }
            set
            {
                SetProperty(ref updateAxisView, value);
            }
        }

        public bool ShowXLabel
        {
            get
            {
                return showXLabel;
            }
            set
            {
                SetProperty(ref showXLabel, value);
            }
        }

        /// <summary>
        /// Frequency × 3, so three seconds of samples at the current rate; for example, 50 Hz gives
        /// 150.
        /// </summary>
        public ReadOnlyReactiveProperty<int> MinRangeX { get; private set; }

        [Obsolete]
        public ReadOnlyReactiveProperty<bool> IsScrollingChartsEnabled { get; }

        /// <summary>
        /// Samples per second of the context; it drives X-axis sizing and the X labels.
        /// </summary>
        public ReadOnlyReactiveProperty<int> Frequency { get; }

        /// <summary>
        /// Private. Its changes drive the session flow in TrainingState_PropertyChanged.
        /// </summary>
        ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        public ICommand StartTestCommand { get; }

        public ICommand PauseTestCommand { get; }

        public ICommand DiscardTestCommand { get; }

        public ICommand ZeroTestCommand { get; }

        public ICommand FinishTestCommand { get; }

        public ICommand DataClickCommand { get; private set; }

        public ICommand RangeChangedCommand { get; private set; }

        public ICommand ToggleShowHideForceTraceCommand { get; }


        /// <summary>
        /// Builds the commands, series, legend entries and axis defaults. On its own it leaves
        /// every injected service null, so the test commands and handlers only work through the
        /// second constructor.
        /// </summary>
        public ChartsControlViewModel()
        {
            StartTestCommand = new DelegateCommand(StartTest, CanStartTest);
            // Prism re-queries CanPauseTest whenever IsTestRunning.Value changes.
            PauseTestCommand = new DelegateCommand(PauseTest, CanPauseTest).ObservesProperty(() => IsTestRunning.Value);
            DiscardTestCommand = new DelegateCommand(DiscardTest);
            ZeroTestCommand = new DelegateCommand(ZeroDevice);
            FinishTestCommand = new DelegateCommand(FinishTest);

            // The parameter is the legend entry that was clicked; the CanExecute check rejects the
            // fixed reference lines.
            ToggleShowHideForceTraceCommand = new DelegateCommand<ForceTraceViewModel>(ToggleShowHideForceTrace, CanToggleShowHideForceTrace);

            leftForceValues = new GearedValues<double>
            {
                Quality = Quality.Low
            };

            rightForceValues = new GearedValues<double>
            {
                Quality = Quality.Low
            };

            // Each brush falls back to a fixed color when the application resource is not found.
            leftForces = new ForceTraceViewModel
            {
                Title = Properties.Resources.LeftFull,
                Tag = "Left",
                Stroke = System.Windows.Application.Current.TryFindResource("Prirarel.Blue.ColorBrush") as SolidColorBrush ??
                    new SolidColorBrush(Color.FromRgb(0, 162, 255))
            };
            rightForces = new ForceTraceViewModel
            {
                Title = Properties.Resources.RightFull,
                Tag = "Right",
                Stroke = System.Windows.Application.Current.TryFindResource("Prirarel.Orange.ColorBrush") as SolidColorBrush ??
                    new SolidColorBrush(Color.FromRgb(255, 122, 0))
            };
            ForceTraceViewModel targetFt = new ForceTraceViewModel
            {
                Title = Properties.Resources.RepetitionTarget,
                Tag = "RepTarget",
                Stroke = System.Windows.Application.Current.TryFindResource("Prirarel.Green.50.ColorBrush") as SolidColorBrush ??
                    new SolidColorBrush(Colors.Green) { Opacity = 0.5 }
            };
            ForceTraceViewModel maxLeftFt = new ForceTraceViewModel
            {
                Title = Properties.Resources.MaxLeftForce,
                Tag = "MaxLeft",
                Stroke = System.Windows.Application.Current.TryFindResource("Prirarel.Blue.50.ColorBrush") as SolidColorBrush ??
                    new SolidColorBrush(Color.FromRgb(0, 162, 255)) { Opacity = 0.5 },
                StrokeDashArray = new DoubleCollection { 2 }
            };
            ForceTraceViewModel maxRightFt = new ForceTraceViewModel
            {
                Title = Properties.Resources.MaxRightForce,
                Tag = "MaxRight",
                Stroke = System.Windows.Application.Current.TryFindResource("Prirarel.Orange.50.ColorBrush") as SolidColorBrush ??
                    new SolidColorBrush(Color.FromRgb(255, 122, 0)) { Opacity = 0.5 },
                StrokeDashArray = new DoubleCollection { 2 }
            };

            ForceTraces = new List<ForceTraceViewModel> { LeftForces, RightForces, targetFt, maxLeftFt, maxRightFt };

            trainingStateSections = new SectionsCollection();

            // Axis defaults. AdjustMaxXAxis later overwrites MaxX whenever the frequency or the
            // mode changes.
            maxX = maxXAxis;
            maxY = MaxYAxis;
            minX = 0;

            UpdateAxisView = false;
            ShowXLabel = true;
            // Y labels show the plain value followed by " N".
            YFormatter = value => string.Format("{0} N", value);
            XFormatter = value => string.Format("{0} {1}", value * 0.02, Properties.Resources.Second.ToString());
            RangeChangedCommand = new DelegateCommand<RangeChangedEventArgs>(RangeChangedHandler);
        }

        /// <summary>
        /// Chains to the parameterless constructor, then wires the context's observable properties
        /// to chart state and the logger's calibration event to this instance.
        /// </summary>
        public ChartsControlViewModel(IEventAggregator eventAggregator,
            IDataLogger dataLogger,
            IUSBDeviceService usbDeviceService,
            AthleteContext userAthleteContext,
            NordBordTrainingContext nordBordTrainingContext,
            NordBordTestHistoryContext testHistoryContext,
            IRegionManager regionManager) : this()
        {

            this.userAthleteContext = userAthleteContext;
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.testHistoryContext = testHistoryContext;

            this.usbDeviceService = usbDeviceService;
            this.dataLogger = dataLogger;
            this.regionManager = regionManager;

            this.eventAggregator = eventAggregator;
            // Routes external Start, Pause, Discard, Zero and Finish buttons to the same commands
            // the view uses.
            this.eventAggregator.GetEvent<TestButtonEvent>().Subscribe(TestButtonEvent_Handler);

            // The true argument makes ObserveProperty push the current value at once, so the
            // reactive property starts out populated.
            var testType = nordBordTrainingContext.ObserveProperty(c => c.TestType, true);
            TestType = testType.ToReadOnlyReactiveProperty();
            // Any change of test type asks the view to show both force traces again.
            TestType.PropertyChanged += (o, e) => { ShowAllForceTraces(); };

            var currentExerciseItem = nordBordTrainingContext.ObserveProperty(c => c.CurrentExerciseItem, true);
            ExerciseItem = currentExerciseItem.ToReadOnlyReactiveProperty();

            // Every cast to NordBordTestContext in this class assumes the training context is one
            // at run time.
            TrainingTestType = currentExerciseItem
                .Select(e => e?.GetNordBordTestType(((NordBordTestContext)nordBordTrainingContext).TestTypes))
                .ToReadOnlyReactiveProperty();
            TrainingTestType.PropertyChanged += (o, e) => { ShowAllForceTraces(); };

            IsTrainingMode = nordBordTrainingContext.ObserveProperty(c => c.IsTrainingMode, true)
                            .ToReadOnlyReactiveProperty();
            // A change of mode resizes the default X window through AdjustMaxXAxis.
            IsTrainingMode.PropertyChanged += IsTrainingMode_PropertyChanged;

            // Re-evaluates both traces from the test type and the exercise type, treating a
            // missing type as inner paddles active, then raises change notices because the same
            // objects were mutated.
            IsTrainingMode.PropertyChanged += (o, e) =>
            {
                leftForces.Reevaluate(
                    null,
                    ((NordBordTestContext)nordBordTrainingContext).TestType?.InnerPaddlesAreActive ?? true,
                    nordBordTrainingContext.CurrentExerciseItem?.TestType?.InnerPaddlesAreActive ?? true,
                    ((NordBordTestContext)nordBordTrainingContext).TestType?.InnerLeftDescription,
                    nordBordTrainingContext.CurrentExerciseItem?.TestType?.InnerLeftDescription,
                    nordBordTrainingContext.IsTrainingMode,
                    null);
                rightForces.Reevaluate(
                    null,
                    ((NordBordTestContext)nordBordTrainingContext).TestType?.InnerPaddlesAreActive ?? true,
                    nordBordTrainingContext.CurrentExerciseItem?.TestType?.InnerPaddlesAreActive ?? true,
                    ((NordBordTestContext)nordBordTrainingContext).TestType?.InnerRightDescription,
                    nordBordTrainingContext.CurrentExerciseItem?.TestType?.InnerRightDescription,
                    nordBordTrainingContext.IsTrainingMode,
                    null);
                RaisePropertyChanged(nameof(LeftForces));
                RaisePropertyChanged(nameof(RightForces));
            };

            var threshold = nordBordTrainingContext.ObserveProperty(c => c.RepThreshold, true);
            // The test-type stream only triggers a re-emit; the value always comes from the inner
            // combination. For example, test mode with RepThreshold null gives 150, and training
            // mode gives 0.
            RepTarget = testType.CombineLatest(
                    // training mode ignores the repetition threshold setting
                    IsTrainingMode.CombineLatest(threshold, (i, r) => i ? 0 : r.GetValueOrDefault(150)),
                    (t, r) => r).ToReactiveProperty();

            MinRangeX = nordBordTrainingContext.ObserveProperty(t => t.Frequency, true)
                .Select(f => f * 3)
                .ToReadOnlyReactiveProperty();

            XFormatter = XFormat;
            ScrollerXFormatter = XFormat;

            // Two-way synchronized with the context, so setting either side updates the other.
            IsTestRunning = nordBordTrainingContext.ToReactivePropertyAsSynchronized(c => c.IsTestRunning);
            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged += RawResultsCollectionChanged_Handler;

            LeftDescription = TestType.Select(t => t?.InnerLeftDescription).ToReadOnlyReactiveProperty();
            // Each description change re-evaluates with both the test and training descriptions
            // plus the mode, the same inputs the mode handler passes.
            LeftDescription.PropertyChanged += (o, e) =>
            {
                leftForces.Reevaluate(null, null, null, LeftDescription.Value, TrainingLeftDescription.Value, nordBordTrainingContext.IsTrainingMode);
                RaisePropertyChanged(nameof(LeftForces));
            };
            RightDescription = TestType.Select(t => t?.InnerRightDescription).ToReadOnlyReactiveProperty();
            RightDescription.PropertyChanged += (o, e) =>
            {
                rightForces.Reevaluate(null, null, null, RightDescription.Value, TrainingRightDescription.Value, nordBordTrainingContext.IsTrainingMode);
                RaisePropertyChanged(nameof(RightForces));
            };
            TrainingLeftDescription = TrainingTestType.Select(t => t?.InnerLeftDescription).ToReadOnlyReactiveProperty();
            TrainingLeftDescription.PropertyChanged += (o, e) =>
            {
                leftForces.Reevaluate(null, null, null, LeftDescription.Value, TrainingLeftDescription.Value, nordBordTrainingContext.IsTrainingMode);
                RaisePropertyChanged(nameof(LeftForces));
            };
            TrainingRightDescription = TrainingTestType.Select(t => t?.InnerRightDescription).ToReadOnlyReactiveProperty();
            TrainingRightDescription.PropertyChanged += (o, e) =>
            {
                rightForces.Reevaluate(null, null, null, RightDescription.Value, TrainingRightDescription.Value, nordBordTrainingContext.IsTrainingMode);
                RaisePropertyChanged(nameof(RightForces));
            };
            IsLeftVisible = nordBordTrainingContext.ObserveProperty(c => c.IsLeftVisible, true)
                .ToReadOnlyReactiveProperty();
            // Context visibility flags are pushed into the legend entries here;
            // ToggleShowHideForceTrace never sets IsVisible itself.
            IsLeftVisible.PropertyChanged += (o, e) =>
            {
                leftForces.IsVisible = IsLeftVisible.Value;
                RaisePropertyChanged(nameof(LeftForces));
            };
            IsRightVisible = nordBordTrainingContext.ObserveProperty(c => c.IsRightVisible, true)
                .ToReadOnlyReactiveProperty();
            IsRightVisible.PropertyChanged += (o, e) =>
            {
                rightForces.IsVisible = IsRightVisible.Value;
                RaisePropertyChanged(nameof(RightForces));
            };
            IsTestRunning = nordBordTrainingContext.ToReactivePropertyAsSynchronized(c => c.IsTestRunning);
            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged += RawResultsCollectionChanged_Handler;

            TrainingState = nordBordTrainingContext.ObserveProperty(t => t.CurrentTrainingState, true).ToReadOnlyReactiveProperty();
            // Session flow, meaning starts, pauses, markers and zoom, is driven from this
            // subscription.
            TrainingState.PropertyChanged += TrainingState_PropertyChanged;

            MinRangeX = nordBordTrainingContext.ObserveProperty(t => t.Frequency, true)
                .Select(f => f * 3).ToReadOnlyReactiveProperty();

            XFormatter = XFormat;

            Frequency = nordBordTrainingContext.ObserveProperty(t => t.Frequency, true).ToReadOnlyReactiveProperty();
            // A frequency change resizes the X window and recomputes the milliseconds per sample
            // used by the X labels.
            Frequency.PropertyChanged += Frequency_PropertyChanged;

            AxisUnit = ((NordBordTestContext)nordBordTrainingContext).Frequency;

            // Calibration tables from the logger arrive here, including any reply to the request
            // FinishTest makes.
            dataLogger.CalibrationTableForChannel += CalibrationTableForChannel_EventHandler;
        }


        /// <summary>
        /// Returns at once for an instance built only by the parameterless constructor, where
        /// eventAggregator is null. Otherwise it detaches several of the subscriptions made in the
        /// injecting constructor.
        /// </summary>
        ~ChartsControlViewModel()
        {
            if (eventAggregator == null)
            {
                return;
            }

            eventAggregator.GetEvent<TestButtonEvent>().Unsubscribe(TestButtonEvent_Handler);
            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged -= RawResultsCollectionChanged_Handler;
            Frequency.PropertyChanged -= Frequency_PropertyChanged;

            TrainingState.PropertyChanged -= Frequency_PropertyChanged;

            dataLogger.CalibrationTableForChannel -= CalibrationTableForChannel_EventHandler;
        }

        #region ControlCommands

        /// <summary>
        /// Training needs a device, an athlete and a selected program; a test needs a device, an
        /// athlete, a test type and a knee position.
        /// </summary>
        private bool CanStartTest()
        {
            return nordBordTrainingContext.IsTrainingMode

                ? usbDeviceService?.SelectedDevice != null
                && userAthleteContext?.SelectedAthlete != null
                && nordBordTrainingContext.SelectedTrainingProgram != null

                : usbDeviceService?.SelectedDevice != null
                && userAthleteContext?.SelectedAthlete != null
                && ((NordBordTestContext)nordBordTrainingContext)?.TestType != null
                && ((NordBordTestContext)nordBordTrainingContext)?.KneePosition != null;
        }

        /// <summary>
        /// async void, so no caller waits for it: commands, FinishTest and training-state changes
        /// all continue at once. The training branch resumes after StartExercise completes.
        /// </summary>
        private async void StartTest()
        {
            Log.Debug("StartTest: Begin.");

            // Refreshes the axis unit in case the frequency changed since construction.
            AxisUnit = ((NordBordTestContext)nordBordTrainingContext).Frequency;

            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged -= RawResultsCollectionChanged_Handler;

            // The raw-results handler was detached just above so live appends are not redrawn
            // through it; DiscardTest attaches it again. The action, once set, resumes logging for
            // a paused session.
            Action action = null;

            // Test mode: configure the device, attach the handlers, then either resume or start
            // logging.
            if (!nordBordTrainingContext.IsTrainingMode)
            {
                // Stops here; InitializeDevice has already published the error and paused the
                // exercise.
                if (!InitializeDevice())
                {
                    return;
                }

                // Handlers are attached before logging starts or resumes, so the first samples
                // reach them.
                SetEventHandlers();
                var testMode = NordbordTest.ToEnum(((NordBordTestContext)nordBordTrainingContext).TestType.Name);
                action = () => dataLogger.ResumeLogging(
                    ((NordBordTestContext)nordBordTrainingContext).KneePosition.KneePositionID,
                    testMode,
                    TestSelection.Mode.Manual,
                    usbDeviceService.SelectedDevice.AttachmentType,
                    usbDeviceService.SelectedDevice.DeviceDescription);

                // StartTest disables selection, so a disabled selection here means the session was
                // already started, and logging resumes instead of starting fresh.
                if (!((NordBordTestContext)nordBordTrainingContext).IsSelectionEnabled)
                {
                    action();

                    Log.Information("StartTest: Resume Previous Test.");
                }
                else
                {
                    ((NordBordTestContext)nordBordTrainingContext).Clear();
                    // New test: the context data (cleared on the line above), the chart and the
                    // maxima all start from zero.
                    ZeroCharts();
                    MaxLeft = 0;
                    MaxRight = 0;

                    // Detection threshold is RepTarget when positive, otherwise 75, and never
                    // below 10. For example, 0 gives 75, 5 gives 10 and 150 gives 150.
                    int repetitionDetection = RepTarget.Value > 0 ? RepTarget.Value : 75;
                    if (repetitionDetection < 10)
                    {
                        repetitionDetection = 10;
                    }
                    dataLogger.StartLogging(
                        ((NordBordTestContext)nordBordTrainingContext).KneePosition.KneePositionID,
                        testMode,
                        TestSelection.Mode.Manual,
                        repetitionDetection,
                        usbDeviceService.SelectedDevice.AttachmentType,
                        usbDeviceService.SelectedDevice.DeviceDescription);
                    ((NordBordTestContext)nordBordTrainingContext).TestDate = DateTimeOffset.UtcNow;

                    Log.Information($"{nameof(StartTest)}: Start New Test. Test Mode [{testMode}], Rep Target [{repetitionDetection}], Attachment [{usbDeviceService.SelectedDevice.AttachmentType}], Device [{usbDeviceService.SelectedDevice.DeviceDescription}]");
                }
            }
            else
            {
                // Training mode configures the device before the exercise starts.
                if (!InitializeDevice())
                {
                    return;
                }

                // Only a fresh session initializes the exercise; a paused one carries on from
                // where it stopped.
                if (((NordBordTestContext)nordBordTrainingContext).IsSelectionEnabled)
                {
                    nordBordTrainingContext.InitializeExercise();
                }
                // A false result ends the start. Only when the state is still None is the error
                // shown and the user sent to the program builder.
                if (!await nordBordTrainingContext.StartExercise())
                {
                    if (nordBordTrainingContext.CurrentTrainingState == TrainingStates.None)
                    {
                        ShowErrorAndNavigateToTrainingProgramBuilder(Properties.Resources.NoForceTargetAvailable);
                    }
                    return;
                }

                SetEventHandlers();
                // Training uses rep-max mode and passes whether the exercise's Laterality is
                // non-zero.
                var testMode = NordbordTest.ToEnum(nordBordTrainingContext.CurrentExerciseItem.TestType.Name, takeRepMax: true, (int)nordBordTrainingContext.CurrentExerciseItem.Laterality != 0);
                const int repetitionThreshold = 0; // No need to detect reps (done in the exercise ProgressState level)
                dataLogger.StartLogging(
                    ((NordBordTestContext)nordBordTrainingContext).KneePosition.KneePositionID,
                    testMode,
                    TestSelection.Mode.Manual,
                    repetitionThreshold,
                    usbDeviceService.SelectedDevice.AttachmentType,
                    usbDeviceService.SelectedDevice.DeviceDescription);

                Log.Information($"{nameof(StartTest)}: Start New Training. Test Mode [{testMode}], Rep Detection [{repetitionThreshold}], Attachment [{usbDeviceService.SelectedDevice.AttachmentType}], Device [{usbDeviceService.SelectedDevice.DeviceDescription}]");
                action = () => dataLogger.ResumeLogging(
                    ((NordBordTestContext)nordBordTrainingContext).KneePosition.KneePositionID,
                    testMode,
                    TestSelection.Mode.Manual,
                    usbDeviceService.SelectedDevice.AttachmentType,
                    usbDeviceService.SelectedDevice.DeviceDescription);
            }

            // Starts the periodic keep-alive; PauseTest cancels it through this source.
            resumeTokenSource = new CancellationTokenSource();
            KeepTestAlive(resumeTokenSource.Token);

            // Both traces are made visible again at every start.
            ShowAllForceTraces();

            ((NordBordTestContext)nordBordTrainingContext).IsTestRunning = true;
            ((NordBordTestContext)nordBordTrainingContext).IsSelectionEnabled = false;

            // Hides the X labels while the session is live; FinishTest shows them again.
            ShowXLabel = false;

            if (!((NordBordTestContext)nordBordTrainingContext).HasTestRun)
            {
                ((NordBordTestContext)nordBordTrainingContext).HasTestRun = true;
            }
        }

        /// <summary>
        /// Pausing is allowed while running, or once any raw samples exist.
        /// </summary>
        private bool CanPauseTest()
        {
            return IsTestRunning.Value || ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.Any();
        }

        private void PauseTest()
        {
            // The guard is repeated here because DiscardTest and FinishTest call this method
            // directly.
            if (!CanPauseTest())
            {
                return;
            }

            try
            {
                // Cancels the keep-alive loop before stopping the logger. A logger failure is
                // published and logged but not rethrown.
                resumeTokenSource?.Cancel();
                dataLogger.StopLogging(usbDeviceService.SelectedDevice?.DeviceDescription);
            }
            catch (Exception e)
            {
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.StartPause, Properties.Resources.PauseTestError, false, null));
                eventAggregator.GetEvent<DeviceErrorEvent>().Publish();

                Log.Error(e, "Unable to Pause Test. Device is not ready");
            }
            finally
            {
                // Runs whether or not stopping threw, so the exercise is paused after every pause
                // attempt that gets past the guard.
                nordBordTrainingContext.PauseExercise();
            }

            // Balances SetEventHandlers in StartTest; without it, the next start would add a
            // second set of handlers and every batch would be handled twice.
            UnsetEventHandlers();
            ((NordBordTestContext)nordBordTrainingContext).IsTestRunning = false;
            nordBordTrainingContext.ShowForceTraceToCharts = false;
        }

        private void ZeroDevice()
        {
            // Zeroes the device through the logger and confirms with a popup; chart data is not
            // touched.
            dataLogger.ZeroCal(usbDeviceService.SelectedDevice.DeviceDescription);
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Zero, Properties.Resources.ZeroNowCompleted, false, null));
        }

        private void ZeroCharts()
        {
            ZeroCharts(true);
        }

        /// <summary>
        /// Clears the series and markers but keeps the maxima. With resetView it also restores the
        /// Default layout, or only the X window in training mode.
        /// </summary>
        private void ZeroCharts(bool resetView)
        {
            if (resetView)
                ClearCharts(false, nordBordTrainingContext.IsTrainingMode ? ViewState.ResetDefaultX : ViewState.Default);
            else
                ClearCharts(false);
        }

        private void DiscardTest()
        {
            // Pauses first so no handler adds data while the context and charts are being cleared.
            PauseTest();
            nordBordTrainingContext.Clear(true);
            MaxLeft = 0;
            MaxRight = 0;
            ZeroCharts();
            // Ends on the Default layout in both modes, overriding the training-mode choice made
            // inside ZeroCharts.
            ResetView(ViewState.Default);
            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged -= RawResultsCollectionChanged_Handler;
            ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.CollectionChanged += RawResultsCollectionChanged_Handler;
        }

        /// <summary>
        /// In training, finishing moves to the next exercise and restarts logging unless the
        /// program is Finished or Paused. Otherwise it marks the test finished and redraws the
        /// whole recording.
        /// </summary>
        private void FinishTest()
        {
            PauseTest();

            if (nordBordTrainingContext.IsTrainingMode && nordBordTrainingContext.CurrentExerciseItem != null)
            {
                // A ramp is promoted to Training first, so ProceedToNextExercise starts from the
                // Training state.
                if (nordBordTrainingContext.CurrentTrainingState == TrainingStates.Ramp)
                {
                    nordBordTrainingContext.CurrentTrainingState = TrainingStates.Training;
                }
                nordBordTrainingContext.ProceedToNextExercise(true);
                switch (nordBordTrainingContext.CurrentTrainingState)
                {
                    case TrainingStates.Finished:
                    case TrainingStates.Paused:
                        break;
                    default:
                        {
                            // StartTest is async void, so this returns before the next exercise
                            // has finished starting.
                            StartTest();
                            break;
                        }
                }
                return;
            }

            ((NordBordTestContext)nordBordTrainingContext).IsTestFinished = true;

            UpdateAxisView = false;
            ShowXLabel = true;

            // Sets X from the live counts before the series are cleared; both drawing helpers fit
            // the view again after refilling.
            ResetView(ViewState.ShowAllPlusMargin);
            // Clears the series and markers but keeps MaxLeft and MaxRight.
            ZeroCharts(false);
            // Requests channel 0 calibration; CalibrationTableForChannel_EventHandler stores
            // whatever table that event delivers.
            dataLogger.GetCalibrationTable(0);

            Log.Information($"{nameof(FinishTest)}: Draw Charts from Model");
            // Reached in training mode only when there is no current exercise item.
            if (nordBordTrainingContext.IsTrainingMode)
            {
                DrawTrainingChartsFromModel();
            }
            else
            {
                DrawChartsFromModel(((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults);
            }
        }
        #endregion
        #region EventHandler

        /// <summary>
        /// ToggleShowHide Command handlers
        /// </summary>
        /// <param name="forceTraceViewModel"></param>
        /// <returns></returns>
        private bool CanToggleShowHideForceTrace(ForceTraceViewModel forceTraceViewModel)
        {
            // Case-insensitive. A null or empty tag, or one of the reference-line tags, disables
            // the toggle; any other tag enables it.
            if (forceTraceViewModel == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(forceTraceViewModel.Tag))
            {
                return false;
            }

            switch (forceTraceViewModel.Tag.ToLower())
            {
                case "target":
                case "reptarget":
                case "maxleft":
                case "maxright":
                    return false;
                default:
                    return true;
            }
        }

        private void ToggleShowHideForceTrace(ForceTraceViewModel forceTraceViewModel)
        {
            // Publishes a toggle request for the left or right trace; every other tag does
            // nothing.
            switch (forceTraceViewModel.Tag.ToLower())
            {
                case "left":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>()
                        .Publish(new ChartsSeriesVisibilityEventArgument { ToggleInnerLeftVisibility = true });
                    break;
                case "right":
                    eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>()
                        .Publish(new ChartsSeriesVisibilityEventArgument { ToggleInnerRightVisibility = true });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Subscribe to Test Button Events (Start, Pause, Discard, Zero, Finish)
        /// </summary>
        /// <param name="testButtonId"></param>
        private void TestButtonEvent_Handler(TestButtonId testButtonId)
        {
            // StartPause and unknown ids are ignored. The rest go through the commands, so the
            // same code runs as for clicks in the view.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// DataReceived event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">NordBordData</param>
        private void DataReceived_EventHandler(object sender, EventArgs e)
        {
            // Ignores events that are not NordBordData or that carry no samples.
            var dataPoint = e as NordBordData;
            if (dataPoint?.OutputList?.Any() != true)
            {
                return;
            }

            var dataOutputList = dataPoint.OutputList;

            // Test mode keeps every raw sample in the context; the append runs on the thread pool,
            // so this handler does not wait for it.
            if (!(nordBordTrainingContext.IsTrainingMode))
            {
                Task.Run(() => ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.AddRange(
                    dataPoint.OutputList.Select(o =>
                    new RawForceData()
                    {
                        LeftForce = o.LeftInner,
                        RightForce = o.RightInner,
                        LeftTorque = o.LeftLegTorque,
                        RightTorque = o.RightLegTorque,
                        Ticks = o.Ticks
                    })));
            }

            // The chart gets samples at all times in test mode, and in training only while
            // ShowForceTraceToCharts is set.
            if (!(nordBordTrainingContext.IsTrainingMode)
                || nordBordTrainingContext.ShowForceTraceToCharts)
            {
                var inners = dataOutputList.Select(o => o.LeftInner);
                var outers = dataOutputList.Select(o => o.RightInner);
                LeftForceValues.AddRange(inners);
                RightForceValues.AddRange(outers);

                // Caps the series at about 95% of MaxX by dropping the oldest samples. For
                // example, with MaxX 750 the cap is (int)712.5 = 712, so 720 samples remove 8 from
                // each side.
                var removeCount = RightForceValues.Count - (int)(MaxX * ThresholdToIncreaseMaxX);
                if (removeCount > 0)
                {
                    // On the first trim the markers are cleared, because their stored indices
                    // shift once samples leave the front, and UpdateAxisView switches on.
                    if (UpdateAxisView == false)
                    {
                        ClearTrainingStateSections();
                        UpdateAxisView = true;
                    }
                    for (int i = 0; i < removeCount; i++)
                    {
                        LeftForceValues.RemoveAt(0);
                        RightForceValues.RemoveAt(0);
                    }
                }
            }

            // Maxima are tracked in test mode, and in training only while RecordForceTrace is set.
            if (!(nordBordTrainingContext.IsTrainingMode)
                || nordBordTrainingContext.RecordForceTrace)
            {
                // Batch maxima are computed on this thread before the background tasks capture
                // them.
                var maxLeft = dataOutputList.Max(o => o.LeftInner);
                var maxRight = dataOutputList.Max(o => o.RightInner);
                Task.Run(() =>
                {
                    if (MaxLeft < maxLeft)
                    {
                        MaxLeft = maxLeft;
                    }
                    if (MaxRight < maxRight)
                    {
                        MaxRight = maxRight;
                    }

                    // Live rescale happens only in test mode and only while MaxY is a number; NaN
                    // keeps the chart sizing Y itself.
                    if (!nordBordTrainingContext.IsTrainingMode && !double.IsNaN(MaxY))
                    {
                        // Update graph max right away only when test mode
                        var max = Math.Max(MaxLeft, MaxRight);
                        if (max > MaxY)
                        {
                            // Rounds up to a multiple of 50, leaving more than 50 and at most 100
                            // of headroom. For example, 637 % 50 = 37, so MaxY = 637 + 100 − 37 =
                            // 700.
                            MaxY = max + 100 - (max % 50);
                        }
                    }
                });
                // Updates the context's LiveMax separately from MaxLeft and MaxRight.
                Task.Run(() => UpdateLiveMax(maxLeft, maxRight));
            }

            // Runs for every batch; TrainingMode_HandleDataChanged returns at once unless a
            // training exercise is being shown.
            Task.Run(() => TrainingMode_HandleDataChanged(dataOutputList));
        }

        private void TrainingMode_HandleDataChanged(List<NordBordData> dataOutputList)
        {
            var ei = nordBordTrainingContext.CurrentExerciseItem;
            // Goes on only in training, with the current exercise not yet completed and its trace
            // being shown.
            if (!(nordBordTrainingContext.IsTrainingMode)
                || ei?.IsCompleted == true
                || !(nordBordTrainingContext.ShowForceTraceToCharts))
            {
                return;
            }

            // Deferred LINQ projection: each enumeration below builds fresh RawForceDataExtended
            // objects from the same samples.
            var rawForceData = dataOutputList.Select(d =>
                new RawForceDataExtended()
                {
                    InnerLeftForce = d.LeftInner,
                    InnerRightForce = d.RightInner,
                    LeftTorque = d.LeftLegTorque,
                    OuterLeftForce = d.LeftOuter,
                    OuterRightForce = d.RightOuter,
                    RightTorque = d.RightLegTorque,
                    Ticks = d.Ticks
                });

            // During Ramp nothing is stored; the samples only feed PeekProgress.
            if (nordBordTrainingContext.CurrentTrainingState == TrainingStates.Ramp)
            {
                // peek progress with the raw force data
                if (!nordBordTrainingContext.CurrentExerciseItem.PeekProgress(rawForceData, ((NordBordTestContext)nordBordTrainingContext).Frequency))
                {
                    return;
                }
                // goto the next exercise, waiting for confirmation
                nordBordTrainingContext.ProceedToNextExercise(false);
            }
            else if (nordBordTrainingContext.CurrentTrainingState == TrainingStates.Training
                && nordBordTrainingContext.RecordForceTrace)
            {
                // Velocity exercises store a batch only when MakeProgress accepts it; other
                // contraction types store every batch.
                if (nordBordTrainingContext.CurrentExerciseItem.ContractionType == ContractionType.Velocity)
                {
                    // update progress with the raw force data
                    if (nordBordTrainingContext.CurrentExerciseItem.MakeProgress(rawForceData, ((NordBordTestContext)nordBordTrainingContext).Frequency))
                    {
                        ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.AddRange(rawForceData);
                    }

                    // no need to proceed the ExerciseState yet
                }
                else
                {
                    ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults.AddRange(rawForceData);
                }
            }
        }

        /// <summary>
        /// RepetitionChanged Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionChanged_EventHandler(object sender, EventArgs e)
        {
            // Handles a repetition reported for both sides: records the latest rep's left and
            // right forces, then advances with ProceedToNextRep(true).
            Log.Information($"{nameof(RepetitionChanged_EventHandler)} In.");
            // Expects RepsLists; only the Force construction and storage are inside the try.
            var repsLists = e as RepsLists;
            var rep = repsLists.RepsList?.LastOrDefault();

            if (rep != null)
            {
                try
                {
                    // Left takes its ticks from RepetitionData and right from RepetitionData2;
                    // missing data gives 0 ticks.
                    var leftForce = new Force(rep.Left, rep.Id.ToString(), true)
                    {
                        Torque = rep.LeftTorque,
                        Ticks = rep.RepetitionData?.Ticks ?? 0
                    };
                    ((NordBordTestContext)nordBordTrainingContext).RepLeftResults.Add(leftForce);

                    var rightForce = new Force(rep.Right, rep.Id.ToString(), true)
                    {
                        Torque = rep.RightTorque,
                        Ticks = rep.RepetitionData2?.Ticks ?? 0
                    };
                    ((NordBordTestContext)nordBordTrainingContext).RepRightResults.Add(rightForce);
                }
                catch (Exception re)
                {
                    Log.Error(re, $"{nameof(RepetitionChanged_EventHandler)} Error:");
                }
            }
            Log.Information($"{nameof(RepetitionChanged_EventHandler)} Out.");

            // Advances even when no rep was found or recording it failed.
            nordBordTrainingContext.ProceedToNextRep(true);
        }

        /// <summary>
        /// RepetitionLeftChanged Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionLeftChanged_EventHandler(object sender, EventArgs e)
        {
            // Left-only counterpart: stores the latest rep's left force and advances with true.
            Log.Information($"{nameof(RepetitionLeftChanged_EventHandler)} In.");
            var repsLists = e as RepsLists;
            var rep = repsLists.RepsList?.LastOrDefault();

            if (rep != null)
            {
                try
                {
                    var leftForce = new Force(rep.Left, rep.Id.ToString(), true)
                    {
                        Torque = rep.LeftTorque,
                        Ticks = rep.RepetitionData?.Ticks ?? 0
                    };
                    ((NordBordTestContext)nordBordTrainingContext).RepLeftResults.Add(leftForce);
                }
                catch (Exception re)
                {
                    Log.Error(re, $"{nameof(RepetitionLeftChanged_EventHandler)} Error:");
                }
            }
            Log.Information($"{nameof(RepetitionLeftChanged_EventHandler)} Out.");
            nordBordTrainingContext.ProceedToNextRep(true);
        }

        /// <summary>
        /// RepetitionRightChanged Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionRightChanged_EventHandler(object sender, EventArgs e)
        {
            // Right-only counterpart: its Force takes ticks from RepetitionData, and it advances
            // with false.
            Log.Information($"{nameof(RepetitionRightChanged_EventHandler)} In.");
            var repsLists = e as RepsLists;
            var rep = repsLists.RepsList?.LastOrDefault();

            if (rep != null)
            {
                try
                {
                    var rightForce = new Force(rep.Right, rep.Id.ToString(), true)
                    {
                        Torque = rep.RightTorque,
                        Ticks = rep.RepetitionData?.Ticks ?? 0
                    };
                    ((NordBordTestContext)nordBordTrainingContext).RepRightResults.Add(rightForce);
                }
                catch (Exception re)
                {
                    Log.Error(re, $"{nameof(RepetitionRightChanged_EventHandler)} Error:");
                }
            }
            Log.Information($"{nameof(RepetitionRightChanged_EventHandler)} Out.");
            nordBordTrainingContext.ProceedToNextRep(false);
        }

        /// <summary>
        /// RepetitionStarted Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionStarted_EventHandler(object sender, EventArgs e)
        {
            // Both counters take the logger's number rather than incrementing the stored count.
            var repetitions = e as Repetitions;
            // Update rep number. NOTE: Might not be equals to current repCount
            var repCount = repetitions.RepetitionNumber;
            ((NordBordTestContext)nordBordTrainingContext).RepLeftCount = repCount;
            ((NordBordTestContext)nordBordTrainingContext).RepRightCount = repCount;
        }

        /// <summary>
        /// RepetitionLeftStarted Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionLeftStarted_EventHandler(object sender, EventArgs e)
        {
            var repetitions = e as Repetitions;
            var repCount = repetitions.RepetitionNumber;
            ((NordBordTestContext)nordBordTrainingContext).RepLeftCount = repCount;
        }

        /// <summary>
        /// RepetitionRightStarted Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepetitionRightStarted_EventHandler(object sender, EventArgs e)
        {
            var repetitions = e as Repetitions;
            var repCount = repetitions.RepetitionNumber;
            ((NordBordTestContext)nordBordTrainingContext).RepRightCount = repCount;
        }

        /// <summary>
        /// CalibrationTableForChannel Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="calTable"></param>
        private void CalibrationTableForChannel_EventHandler(object sender, CalibrationTable calTable)
        {
            // Tables that are missing or have no calibrations are ignored.
            if (calTable?.Calibrations?.Any() != true)
            {
                return;
            }

            // Channel 0 fills the left value and channel 1 the right; other channels are ignored.
            // The last entry's rounded value is used, or NaN when that entry is null.
            switch (calTable.Channel)
            {
                case 0:
                    var cal = calTable.Calibrations.LastOrDefault();
                    ((NordBordTestContext)nordBordTrainingContext).LeftCalibration = cal?.MvvRounded ?? double.NaN;
                    break;
                case 1:
                    var calt = calTable.Calibrations.LastOrDefault();
                    ((NordBordTestContext)nordBordTrainingContext).RightCalibration = calt?.MvvRounded ?? double.NaN;
                    break;
                default:
                    break;
            }
        }

        #endregion
        #region Helpers

        /// <summary>
        /// XFormat to format X Axis label
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string XFormat(double value)
        {
            // Turns a sample index into time as index × milliseconds per sample. For example,
            // index 100 with a modifier of 20 is 2000 ms.
            return TimeSpan.FromMilliseconds(value * xFormatModifier)
                .ToString(Properties.Resources.Culture, true, false);
        }

        [Obsolete]
        private void RangeChangedHandler(RangeChangedEventArgs eventArgs)
        {
            // Stores the visible range and picks a scroller label format for it.
            ViewRange = eventArgs.Range;
            UpdateScrollerXFormat(ViewRange);
        }

        [Obsolete]
        private void UpdateScrollerXFormat(double range)
        {
            // Chooses the unit by the range's length. For example, range 150 with modifier 20 is
            // 3000 ms, under 4 s, so labels switch to milliseconds; over 4 days they show whole
            // days.
            var xSpan = TimeSpan.FromMilliseconds(range * xFormatModifier);

            if (xSpan.TotalSeconds < 4)
            {
                ScrollerXFormatter = x =>
                {
                    return string.Format("{0}{1}", x * xFormatModifier, Properties.Resources.MilliSecond.ToString()); ;
                };
            }
            else if (xSpan.TotalDays > 4)
            {
                ScrollerXFormatter = x =>
                {
                    var span = TimeSpan.FromMilliseconds(x * xFormatModifier);
                    return string.Format("{0}{1}", span.Days, Properties.Resources.Day.ToString());
                };
            }
            else
            {
                ScrollerXFormatter = XFormat;
            }
        }

        private void RawResultsCollectionChanged_Handler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // StartTest disables selection, so appends made during a running session are ignored
            // here.
            if (!((NordBordTestContext)nordBordTrainingContext).IsSelectionEnabled)
            {
                return;
            }

            if (e.NewItems != null)
            {
                var data = e.NewItems.Cast<RawForceData>();
                Log.Information($"{nameof(RawResultsCollectionChanged_Handler)}: Draw Charts from Model");
                // Redraws the charts from just the items added in this change.
                DrawChartsFromModel(data);
            }

            // A reset or a removal clears the series, maxima and markers and restores the mode's
            // default X window.
            if (e.Action == NotifyCollectionChangedAction.Reset || e.OldItems != null)
            {
                ClearCharts(clearMinMaxValues: true,
                    resetView: nordBordTrainingContext.IsTrainingMode ? ViewState.ResetDefaultX : ViewState.Default);
            }
        }

        private void TrainingState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each training state to chart and session actions; unlisted states do nothing.
            switch (TrainingState.Value)
            {
                case TrainingStates.Training:
                    try
                    {
                        // Marks the state change at the current sample index unless live data has
                        // started scrolling; any failure is swallowed.
                        if (!(UpdateAxisView))
                        {
                            TrainingStateSections.Add(
                                new AxisSection()
                                {
                                    Value = RightForceValues.Count,
                                    ToolTip = TrainingStates.RestRep.GetEnumDescription(),
                                    Stroke = Brushes.Gray,
                                    StrokeDashArray = StrokeDashArray
                                });
                        }
                    }
                    catch (Exception) { }

                    // Starts logging if the session is not already running; Ramp does the same.
                    if (!(((NordBordTestContext)nordBordTrainingContext).IsTestRunning))
                    {
                        StartTest();

                    }
                    break;
                case TrainingStates.ProgramStart:
                    {
                        // A program start clears the series but keeps the maxima and the view,
                        // then stops any running session.
                        ZeroCharts(false);
                        PauseTest();
                        break;
                    }
                case TrainingStates.RestRep:
                    {
                        // During rest, zooms Y to the exercise's target band and resets X.
                        UpdateTrainingTargetZoomView(nordBordTrainingContext.CurrentExerciseItem, nordBordTrainingContext.ZoomBoundRate);
                        ResetView(ViewState.ResetDefaultX);
                        break;
                    }
                case TrainingStates.Ramp:
                    if (!(((NordBordTestContext)nordBordTrainingContext).IsTestRunning))
                    {
                        StartTest();

                    }
                    break;
                case TrainingStates.StartClosed:
                    // Clears the series, maxima and markers without touching the view.
                    ClearCharts(true);
                    break;

                case TrainingStates.ResetZero:
                    ZeroCharts(false);
                    break;
                case TrainingStates.Paused:
                    // Paused marks the current point and publishes FinishTestEvent.
                    TrainingStateSections.Add(
                        new AxisSection()
                        {
                            Value = RightForceValues.Count,
                            ToolTip = TrainingStates.Paused.GetEnumDescription(),
                            Stroke = Brushes.Gray,
                            StrokeDashArray = StrokeDashArray
                        });

                    eventAggregator.GetEvent<FinishTestEvent>().Publish();
                    break;
                default:
                    break;
            }
        }

        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Resizes X first, then sets milliseconds per sample; the 20 fallback applies only
            // when there is no context.
            AdjustMaxXAxis();
            xFormatModifier = nordBordTrainingContext != null ? (1000.0 / Frequency.Value) : 20;
        }

        private void IsTrainingMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustMaxXAxis();
        }

        #endregion

        #region Test Methods

        private bool InitializeDevice()
        {
            // Any failure, including a missing selected device, which throws on the first line, is
            // published and logged, pauses the exercise and returns false.
            try
            {
                dataLogger.SetComPortNumber(usbDeviceService.SelectedDevice.COMPort);
                dataLogger.SetDeviceVersion(usbDeviceService.SelectedDevice.DeviceVersion);
                // BLE is detected from the device description text.
                dataLogger.SetIsBLE(usbDeviceService.SelectedDevice.DeviceDescription == "BLE");
                dataLogger.SetBleDeviceId(usbDeviceService.SelectedDevice.DeviceId);
                // The rate is sent as the frequency followed by "Hz".
                dataLogger.SetSampleRate(
                    $"{((NordBordTestContext)nordBordTrainingContext).Frequency}Hz",
                    usbDeviceService.SelectedDevice.DeviceDescription
                    );
            }
            catch (Exception e)
            {
                eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.StartPause, Properties.Resources.InitialiseDeviceError, false, null));
                eventAggregator.GetEvent<DeviceErrorEvent>().Publish();

                Log.Error(e, "Unable to Start Test");

                nordBordTrainingContext.PauseExercise();
                return false;
            }
            return true;
        }

        private void SetEventHandlers()
        {
            // Each call adds one more subscription to every event. UnsetEventHandlers removes one,
            // so StartTest and PauseTest must stay paired.
            dataLogger.DataReceived += DataReceived_EventHandler;
            dataLogger.RepetitionChanged += RepetitionChanged_EventHandler;
            dataLogger.RepetitionStarted += RepetitionStarted_EventHandler;

            dataLogger.LeftRepetitionChanged += RepetitionLeftChanged_EventHandler;
            dataLogger.LeftRepetitionStarted += RepetitionLeftStarted_EventHandler;

            dataLogger.RightRepetitionChanged += RepetitionRightChanged_EventHandler;
            dataLogger.RightRepetitionStarted += RepetitionRightStarted_EventHandler;
        }

        private void UnsetEventHandlers()
        {
            dataLogger.DataReceived -= DataReceived_EventHandler;
            dataLogger.RepetitionChanged -= RepetitionChanged_EventHandler;
            dataLogger.RepetitionStarted -= RepetitionStarted_EventHandler;

            dataLogger.LeftRepetitionChanged -= RepetitionLeftChanged_EventHandler;
            dataLogger.LeftRepetitionStarted -= RepetitionLeftStarted_EventHandler;

            dataLogger.RightRepetitionChanged -= RepetitionRightChanged_EventHandler;
            dataLogger.RightRepetitionStarted -= RepetitionRightStarted_EventHandler;
        }

        /// <summary>
        /// Pings the logger every interval on a pool thread until the token is cancelled.
        /// Cancellation is checked only after each sleep, so the loop can sleep up to a full
        /// interval after a pause before it exits.
        /// </summary>
        private void KeepTestAlive(CancellationToken cancellationToken, TimeSpan? timespan = null)
        {
            if (!timespan.HasValue)
            {
                timespan = KeepTestAliveDefaultTimeSpan;
            }

            Task.Run(() =>
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(timespan.Value);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    dataLogger.KeepTestAlive();
                    Log.Information($"{nameof(KeepTestAlive)}: For another 3 minutes");
                }
            }, cancellationToken);

        }

        /// <summary>
        /// Asks the view, through an event, to make both inner traces visible.
        /// </summary>
        private void ShowAllForceTraces()
        {
            eventAggregator.GetEvent<ChartsSeriesVisibilityEvent>().Publish(new ChartsSeriesVisibilityEventArgument
            {
                IsInnerLeftVisible = true,
                IsInnerRightVisible = true,
            });
        }

        /// <summary>
        /// Replaces the series with the given data, or with all raw results when it is null, marks
        /// the end, fits the view and updates the maxima in the background.
        /// </summary>
        private void DrawChartsFromModel(IEnumerable<RawForceData> data = null)
        {
            if (data == null)
            {
                data = ((NordBordTestContext)nordBordTrainingContext).RawForceTraceResults;
            }
            LeftForceValues.Clear();
            RightForceValues.Clear();

            // Empty data leaves the series cleared and the view and maxima untouched.
            if (!(data?.Any() == true))
            {
                return;
            }

            var leftForceData = data.Select(fs => fs.LeftForce);
            var rightForceData = data.Select(fs => fs.RightForce);
            LeftForceValues.AddRange(leftForceData);
            RightForceValues.AddRange(rightForceData);

            // The marker is added on the UI dispatcher at the series length after the refill.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TrainingStateSections.Add(
                            new AxisSection()
                            {
                                Value = RightForceValues.Count,
                                ToolTip = TrainingStates.Paused.GetEnumDescription(),
                                Stroke = Brushes.Gray,
                                StrokeDashArray = StrokeDashArray
                            });
            }));

            ResetView(ViewState.ShowAllPlusMargin);

            // Maxima only rise here; callers reset them first when a fresh total is needed.
            Task.Run(() =>
            {
                foreach (var fs in data)
                {
                    if (MaxLeft < fs.LeftForce)
                    {
                        MaxLeft = fs.LeftForce;
                    }
                    if (MaxRight < fs.RightForce)
                    {
                        MaxRight = fs.RightForce;
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds the series from every exercise's repetition data in program order, with a gray
        /// marker after each repetition.
        /// </summary>
        private void DrawTrainingChartsFromModel()
        {
            // This check only logs. The loops below still run and expect Exercises,
            // ExerciseProgress, RepetitionProgresses and RawForceData to be present.
            if (!(nordBordTrainingContext?.SelectedTrainingProgram?.Exercises?.Any(
                ex => ex?.ExerciseProgress?.RepetitionProgresses?.Any(r => r?.RawForceData?.Any() == true) == true) == true))
            {
                Log.Warning($"{nameof(DrawTrainingChartsFromModel)} Error: No force trace Data available to draw.");
            }
            LeftForceValues.Clear();
            RightForceValues.Clear();

            foreach (var ei in nordBordTrainingContext.SelectedTrainingProgram.Exercises)
            {
                foreach (var r in ei.ExerciseProgress.RepetitionProgresses)
                {
                    var data = r.RawForceData;

                    var leftForceData = data.Select(fs => fs.InnerLeftForce);
                    var rightForceData = data.Select(fs => fs.InnerRightForce);
                    LeftForceValues.AddRange(leftForceData);
                    RightForceValues.AddRange(rightForceData);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TrainingStateSections.Add(
                                    new AxisSection()
                                    {
                                        Value = RightForceValues.Count,
                                        ToolTip = TrainingStates.Paused.GetEnumDescription(),
                                        Stroke = Brushes.Gray,
                                        StrokeDashArray = StrokeDashArray
                                    });
                    }));

                    // Unlike the live path, the maxima here also take the outer forces into
                    // account.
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
                        }
                    });
                }
            }
            // The view is fitted once, after every repetition has been appended.
            ResetView(ViewState.ShowAllPlusMargin);

            ShowAllForceTraces();
        }

        /// <summary>
        /// Resets the series, the scroll flag and the markers. Maxima are zeroed by default, and
        /// the view changes only when resetView is given.
        /// </summary>
        private void ClearCharts(bool clearMinMaxValues = true, ViewState? resetView = null)
        {
            Log.Debug($"{nameof(ClearCharts)}({nameof(clearMinMaxValues)}={clearMinMaxValues},{nameof(resetView)}={resetView})");
            LeftForceValues.Clear();
            RightForceValues.Clear();

            UpdateAxisView = false;

            if (clearMinMaxValues)
            {
                MaxLeft = 0;
                MaxRight = 0;
            }

            ClearTrainingStateSections();

            if (resetView.HasValue)
            {
                ResetView(resetView.Value);
            }

        }

        /// <summary>
        /// Update zoom bound such as target lower and top bound, MaxY
        /// </summary>
        /// <param name="exerciseItem"></param>
        /// <param name="zoomBoundRate"></param>
        private void UpdateTrainingTargetZoomView(ExerciseItem exerciseItem, double? zoomBoundRate = null)
        {
            // Bounds default to 0 when the item or a target is missing. The MaxY step reads
            // ForceGoal directly, so it needs a non-null item.
            TargetLowerBound = (int)(exerciseItem?.TargetLow).GetValueOrDefault();
            TargetUpperBound = (int)(exerciseItem?.TargetHigh).GetValueOrDefault();
            if (zoomBoundRate == null)
            {
                zoomBoundRate = 0.2;
            }
            // For example, TargetHigh 300, ForceGoal 250 and the default rate 0.2 give an offset
            // of 50 and a MaxY of 350.
            var offsetY = zoomBoundRate.Value * exerciseItem.ForceGoal;
            MaxY = TargetUpperBound + offsetY;
        }

        private void ResetView(ViewState viewState)
        {
            Log.Information($"{nameof(ResetView)}: Reset View to [{viewState}].");
            // Only the cases below change the axes; ToRecent changes nothing until the series has
            // reached MaxX.
            switch (viewState)
            {
                case ViewState.ShowAll:
                    MaxX = double.NaN;
                    MinX = 0;
                    MaxY = double.NaN;
                    break;
                case ViewState.ShowAllPlusMargin:
                    int maxCount = Math.Max(LeftForceValues.Count, RightForceValues.Count);
                    int sampleRate = ((NordBordTestContext)nordBordTrainingContext).Frequency;
                    // For example, 1200 samples at 50 Hz give a MaxX of 1250.
                    MaxX = maxCount + sampleRate;
                    MinX = 0;
                    MaxY = double.NaN;
                    break;
                case ViewState.ToRecent:
                    // For example, 800 samples with MaxX 750, MinX 0 and ViewRange 0: ViewRange
                    // becomes 750, MinX becomes 50, and MaxX then goes to NaN.
                    if (!double.IsNaN(MaxX) && RightForceValues.Count >= MaxX)
                    {
                        if (ViewRange == 0)
                        {
                            ViewRange = MaxX - MinX;
                        }

                        MinX = RightForceValues.Count - ViewRange;
                        MaxX = double.NaN;
                    }
                    break;

                case ViewState.ResetDefaultX:
                    // Leaves MaxY alone, keeping any target zoom set by
                    // UpdateTrainingTargetZoomView.
                    MaxX = maxXAxis;
                    MinX = 0;
                    UpdateAxisView = false;
                    break;
                case ViewState.Default:
                default:
                    MaxX = maxXAxis;
                    MinX = 0;
                    MaxY = MaxYAxis;
                    UpdateAxisView = false;
                    break;
            }
        }

        /// <summary>
        /// Both branches compute span seconds × Frequency; for example, 15 s at 50 Hz sets maxXAxis
        /// and MaxX to 750. It reads IsTrainingMode and Frequency, so it works only after the
        /// injecting constructor has set them.
        /// </summary>
        private void AdjustMaxXAxis(int defaultTestSpan = 15,
            int defaultTrainingSpan = 15)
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
        /// Shows the error, then opens the builder for the selected program in LeftSideBarRegion
        /// and maximizes that sidebar; it needs a selected program to build the Id parameter.
        /// </summary>
        private void ShowErrorAndNavigateToTrainingProgramBuilder(string errorMessage)
        {
            eventAggregator.GetEvent<TestButtonsPopupEvent>().Publish((TestButtonId.Start, errorMessage, false, null));
            Log.Error("ShowErrorAndNavigateToTrainingProgramBuilder Error: " + errorMessage);

            var tp = nordBordTrainingContext.SelectedTrainingProgram;

            var navigationParameters = new NavigationParameters
            {
                { "Id", tp.Id }
            };
            regionManager.RequestNavigate(
                "LeftSideBarRegion",
                nameof(Prirarel.RalriVex.NordBord.Views.TrainingProgramBuilderControl),
                navigationParameters);
            eventAggregator.GetEvent<SideBarEvent>().Publish(new SideBarEventArgument
            {
                IsLeftSideBarOpen = true,
                IsLeftSideBarMax = true
            });
        }

        /// <summary>
        /// Raises each side of the context's LiveMax only when the new value is higher, and sends
        /// one notification if either side changed.
        /// </summary>
        private void UpdateLiveMax(double newMaxLeft, double newMaxRight)
        {
            bool hasChanged = false;
            if (((NordBordTestContext)nordBordTrainingContext).LiveMax.Left < newMaxLeft)
            {
                ((NordBordTestContext)nordBordTrainingContext).LiveMax.Left = newMaxLeft;
                hasChanged = true;
            }
            if (((NordBordTestContext)nordBordTrainingContext).LiveMax.Right < newMaxRight)
            {
                ((NordBordTestContext)nordBordTrainingContext).LiveMax.Right = newMaxRight;
                hasChanged = true;
            }

            if (hasChanged)
            {
                ((NordBordTestContext)nordBordTrainingContext).NotifyPropertyChanged(nameof(NordBordTestContext.LiveMax));
            }
        }

        private void ClearTrainingStateSections()
        {
            Log.Debug($"{nameof(ClearTrainingStateSections)}()");
            // NOTE: This is a workaround to fix a known error (System.InvalidOperationException: 'Source array was not long enough. Check srcIndex and length, and the array's lower bounds.')
            // that occurs when using a thread that is different from the main UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // NOTE 2: The following should never happen since TrainingStateSections is set in the constructor
                // but we better be prepared to deal with this nonetheless
                try
                {
                    if (TrainingStateSections != null)
                    {
                        if (TrainingStateSections.Count > 0)
                        {
                            TrainingStateSections.Clear();
                        }
                    }
                    else
                    {
                        // Assigning through the property setter raises a change notice, so the
                        // view binds to the new collection.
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
            }));
        }

        #endregion
    }
}
