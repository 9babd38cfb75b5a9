/*
 * Presents a test history context as bindable reactive properties for a history panel:
 * personal-best, baseline and moving-average force sets for adduction and abduction, the
 * moving-average window sizes, and three selection flags. The constructor wires each property to
 * the history or test context, either as a two-way synchronized value or as a one-way projection
 * that caches child view models and reuses them while their left and right values still match.
 * When the current test type uses a single force, a second group of single-force properties is
 * rebuilt for the recorded paddle side; otherwise that group is cleared. Changes to the baseline
 * flag and to the selection flags are written as settings through the storage service, and the
 * history context is loaded once through the initialize command.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// Its reactive properties exist only when it is built with the four-argument constructor; the
    /// parameterless constructor creates nothing but the command.
    /// </summary>
    class HistoryControlViewModel : BindableBase
    {
        /// <summary>
        /// Read only through FlattenedTestType, which decides the one-force behaviour and the two
        /// descriptions.
        /// </summary>
        private readonly GroinBarTestContext groinBarTestContext;
        /// <summary>
        /// Holds the histories, the max, baseline and moving-average sets, the counts and the
        /// selection flags that the properties below mirror.
        /// </summary>
        private readonly GroinBarTestHistoryContext groinBarTestHistoryContext;
        /// <summary>
        /// May be null; both settings handlers then skip the write.
        /// </summary>
        private readonly IStorageService storageService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Set once the history context has initialized without throwing; it makes later runs of
        /// InitializeCommand return early.
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Creates only the command, so every reactive property stays null; the finalizer checks
        /// for this case.
        /// </summary>
        public HistoryControlViewModel()
        {
            InitializeCommand = new DelegateCommand(Initialize);
        }


        /// <summary>
        /// Chains to the parameterless constructor for the command, then builds every property. By
        /// default ObserveProperty pushes the current value at subscription, so each projection
        /// already holds a value when the constructor returns.
        /// </summary>
        public HistoryControlViewModel(
            GroinBarTestContext                   groinBarTestContext,
            GroinBarTestHistoryContext            groinBarTestHistoryContext,
            IStorageService                       storageService,
            IEventAggregator                      eventAggregator)
            : this()
        {
            this.groinBarTestContext        = groinBarTestContext;
            this.groinBarTestHistoryContext = groinBarTestHistoryContext;
            this.storageService             = storageService;
            this.eventAggregator            = eventAggregator;

            // Two-way: writing either side updates the other, so the view can edit the window size
            // of each moving average.
            MovingAverageAdductionTestCount = groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.MovingAverageAdductionCount);
            MovingAverageAbductionTestCount = groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.MovingAverageAbductionCount);

            // Offers every count from zero up to the number of histories inclusive: with 3
            // histories the list is 0, 1, 2, 3, and a null history list gives just 0. A new
            // collection is built only when the context reports that its TestHistories property
            // changed.
            AvailableTestCounts = groinBarTestHistoryContext
                .ObserveProperty(t => t.TestHistories)
                .Select(th => new ObservableCollection<int>(Enumerable.Range(0, (th?.Count ?? 0) + 1)))
                .ToReadOnlyReactiveProperty();

            // Reuses the cached maxAd while its Left and Right values equal the incoming set's
            // Left and Right; a missing cache or any difference builds a new view model labelled
            // with the Max resource. Returning the same instance raises no change under the
            // default distinct-until-changed mode, so the bound control is not replaced.
            PersonalBestAdductionForceSet = groinBarTestHistoryContext
                .ObserveProperty(t => t.MaxAdduction)
                .Select(m =>
                {
                    if (maxAd?.Left == null
                        || maxAd.Left.Value != m.Left
                        || maxAd?.Right == null
                        || maxAd.Right.Value != m.Right)
                    {
                        maxAd = new ForceSetFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max);
                    }
                    return maxAd;
                })
                .ToReadOnlyReactiveProperty();
            // Same caching rule as the adduction personal best, kept in its own maxAb field.
            PersonalBestAbductionForceSet = groinBarTestHistoryContext
                .ObserveProperty(t => t.MaxAbduction)
                .Select(m =>
                {
                    if (maxAb?.Left == null
                        || maxAb.Left.Value != m.Left
                        || maxAb?.Right == null
                        || maxAb.Right.Value != m.Right)
                    {
                        maxAb = new ForceSetFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max);
                    }
                    return maxAb;
                })
                .ToReadOnlyReactiveProperty();

            BaselineAdductionForceSet = groinBarTestHistoryContext
                .ObserveProperty(t => t.BaselineAdduction)
                .Select(m =>
                {
                    // No baseline: every null value replaces the cache with a new blank view model
                    // that carries the tag and aggregator but keeps IsEditable at its default.
                    if (m == null)
                    {
                        baselineAd = new ForceSetFullControlViewModel
                        {
                            Tag              = "BaselineAdduction",
                            EventAggregator  = eventAggregator,
                        };
                        return baselineAd;
                    }
                    // Rebuild only on a missing cache or a changed side value; the new instance
                    // has no label, is made editable, and gets the aggregator plus a Tag that
                    // tells the adduction and abduction baselines apart.
                    if (baselineAd?.Left == null
                        || baselineAd.Left.Value != m.Left
                        || baselineAd?.Right == null
                        || baselineAd.Right.Value != m.Right)
                    {
                        baselineAd = new ForceSetFullControlViewModel(m, string.Empty)
                        {
                            Tag              = "BaselineAdduction",
                            EventAggregator  = eventAggregator,
                        };
                        baselineAd.IsEditable.Value = true;
                    }
                    return baselineAd;
                })
                .ToReadOnlyReactiveProperty();
            // Mirrors the adduction baseline pipeline, using the baselineAb cache and the
            // BaselineAbduction tag.
            BaselineAbductionForceSet = groinBarTestHistoryContext
                .ObserveProperty(t => t.BaselineAbduction)
                .Select(m =>
                {
                    if (m == null)
                    {
                        baselineAb = new ForceSetFullControlViewModel
                        {
                            Tag              = "BaselineAbduction",
                            EventAggregator  = eventAggregator,
                        };
                        return baselineAb;
                    }
                    if (baselineAb?.Left == null
                        || baselineAb.Left.Value != m.Left
                        || baselineAb?.Right == null
                        || baselineAb.Right.Value != m.Right)
                    {
                        baselineAb = new ForceSetFullControlViewModel(m, string.Empty)
                        {
                            Tag              = "BaselineAbduction",
                            EventAggregator  = eventAggregator,
                        };
                        baselineAb.IsEditable.Value = true;
                    }
                    return baselineAb;
                })
                .ToReadOnlyReactiveProperty();

            // Moving averages follow the personal-best caching rule, with the Avg resource as the
            // label and avgAd and avgAb as the caches.
            MovingAverageAdductionForceSet = this.groinBarTestHistoryContext
                .ObserveProperty(t => t.MovingAverageAdduction)
                .Select(m =>
                {
                    if (avgAd?.Left == null
                        || avgAd.Left.Value != m.Left
                        || avgAd?.Right == null
                        || avgAd.Right.Value != m.Right)
                    {
                        avgAd = new ForceSetFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg);
                    }
                    return avgAd;
                })
                .ToReadOnlyReactiveProperty();
            MovingAverageAbductionForceSet = this.groinBarTestHistoryContext
                .ObserveProperty(t => t.MovingAverageAbduction)
                .Select(m =>
                {
                    if (avgAb?.Left == null
                        || avgAb.Left.Value != m.Left
                        || avgAb?.Right == null
                        || avgAb.Right.Value != m.Right)
                    {
                        avgAb = new ForceSetFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg);
                    }
                    return avgAb;
                })
                .ToReadOnlyReactiveProperty();

            // Two-way synced with the context; the handler attached next persists every change of
            // the flag.
            UseNextTestAsBaseline = this.groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.UseNextTestAsBaseline);
            UseNextTestAsBaseline.PropertyChanged += UseNextTestAsBaseLineChanged_EventHandler;

            // The three selection flags are two-way synced with the context and share one handler,
            // which stores the context's featured group as it stands when the change is raised.
            IsPersonalBestSelected = this.groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.IsPersonalBestSelected);
            IsPersonalBestSelected.PropertyChanged += IsSelectionChanged_EventHandler;
            IsBaselineSelected = this.groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.IsBaselineSelected);
            IsBaselineSelected.PropertyChanged += IsSelectionChanged_EventHandler;
            IsMovingAverageSelected = this.groinBarTestHistoryContext
                .ToReactivePropertyAsSynchronized(t => t.IsMovingAverageSelected);
            IsMovingAverageSelected.PropertyChanged += IsSelectionChanged_EventHandler;

            TestType = this.groinBarTestContext
                .ObserveProperty(c => c.FlattenedTestType)
                .ToReadOnlyReactiveProperty();
            // IsOneForce also writes the paddle side into oneForcePaddle before the value is
            // published, so the handler reads the side that belongs to the current test type. Mode
            // None turns off distinct-until-changed, so each new test type raises a change even
            // when the result stays true; for example, a move between two one-force types with
            // different paddles still rebuilds the single-force properties.
            IsOneForceTest = TestType
                .Select(t => t.IsOneForce(out oneForcePaddle))
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.None);
            IsOneForceTest.PropertyChanged += IsOneForceTest_PropertyChanged;
            // The projection already ran during construction, before the handler was attached, so
            // the handler is called once by hand to build the single-force properties for the
            // initial test type.
            IsOneForceTest_PropertyChanged(IsOneForceTest, new PropertyChangedEventArgs(nameof(IsOneForceTest.Value)));

            // A null test type gives null text instead of throwing.
            InnerDescription = TestType
                .Select(t => t?.InnerDescription)
                .ToReadOnlyReactivePropertySlim();

            OuterDescription = TestType
                .Select(t => t?.OuterDescription)
                .ToReadOnlyReactivePropertySlim();
        }


        public ReadOnlyReactiveProperty<ObservableCollection<int>> AvailableTestCounts { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> BaselineAbductionForceSet { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> BaselineAdductionForceSet { get; }
        /// <summary>
        /// BaselineForce, MovingAverageForce, MovingAverageForceTestCount and PersonalBestForce are
        /// set only by the one-force handler, which raises their change notifications itself; they
        /// are null whenever the test is not a one-force test.
        /// </summary>
        public ReadOnlyReactiveProperty<ForceFullControlViewModel> BaselineForce { get; private set; }
        public ReactiveProperty<bool> IsBaselineSelected { get; }
        public ReadOnlyReactiveProperty<bool> IsOneForceTest { get; }
        public ReactiveProperty<bool> IsMovingAverageSelected { get; }
        public ReactiveProperty<bool> IsPersonalBestSelected { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> MovingAverageAbductionForceSet { get; }
        public ReactiveProperty<int> MovingAverageAbductionTestCount { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> MovingAverageAdductionForceSet { get; }
        public ReactiveProperty<int> MovingAverageAdductionTestCount { get; }
        public ReadOnlyReactiveProperty<ForceFullControlViewModel> MovingAverageForce { get; private set; }
        public ReactiveProperty<int> MovingAverageForceTestCount { get; private set; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> PersonalBestAbductionForceSet { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> PersonalBestAdductionForceSet { get; }
        public ReadOnlyReactiveProperty<ForceFullControlViewModel> PersonalBestForce { get; private set; }
        public ReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem> TestType { get; }
        public ReactiveProperty<bool> UseNextTestAsBaseline { get; }
        public ReadOnlyReactivePropertySlim<string> InnerDescription { get; }
        public ReadOnlyReactivePropertySlim<string> OuterDescription { get; }

        /// <summary>
        /// CanInitialize is not passed to the command, so the command always reports that it can
        /// execute; the guard runs inside Initialize.
        /// </summary>
        public ICommand InitializeCommand { get; }


        /// <summary>
        /// Detaches this instance's handlers from its own reactive properties. The null check
        /// covers an instance built with the parameterless constructor, where the properties were
        /// never created.
        /// </summary>
        ~HistoryControlViewModel()
        {
            if (UseNextTestAsBaseline == null)
            {
                return;
            }

            UseNextTestAsBaseline.PropertyChanged -= UseNextTestAsBaseLineChanged_EventHandler;
            IsPersonalBestSelected.PropertyChanged -= IsSelectionChanged_EventHandler;
            IsBaselineSelected.PropertyChanged -= IsSelectionChanged_EventHandler;
            IsMovingAverageSelected.PropertyChanged -= IsSelectionChanged_EventHandler;

            IsOneForceTest.PropertyChanged -= IsOneForceTest_PropertyChanged;
        }

        /// <summary>
        /// Reads the context's current featured group; the selection handler stores its text form.
        /// </summary>
        private FeaturedGroup GetHistorySelection() => groinBarTestHistoryContext.SelectedFeaturedGroup;


        private bool CanInitialize()
        {
            return !isInitialized;
        }

        /// <summary>
        /// Written by IsOneForce inside the IsOneForceTest projection and read by the switch in the
        /// one-force handler.
        /// </summary>
        private PaddleSide oneForcePaddle;
        /// <summary>
        /// Caches compared by each pipeline to decide whether to reuse or rebuild. The single-force
        /// caches keep their values across rebuilds of the one-force pipelines.
        /// </summary>
        private ForceSetFullControlViewModel maxAd;
        private ForceSetFullControlViewModel maxAb;
        private ForceFullControlViewModel    maxForce;
        private ForceSetFullControlViewModel baselineAd;
        private ForceSetFullControlViewModel baselineAb;
        private ForceFullControlViewModel    baselineForce;
        private ForceSetFullControlViewModel avgAd;
        private ForceSetFullControlViewModel avgAb;
        private ForceFullControlViewModel    avgForce;
        /// <summary>
        /// Loads the history context once. The flag is set only after the awaited call completes,
        /// so if that call throws, the flag stays false and the next run of the command tries
        /// again. Because the method is async void, such an exception is not returned to whoever
        /// executed the command.
        /// </summary>
        private async void Initialize()
        {
            if (!CanInitialize())
            {
                return;
            }

            await groinBarTestHistoryContext.Initialize();

            isInitialized = true;
        }


        /// <summary>
        /// Runs when any of the three flags changes and stores the featured group's text under
        /// HistorySelection. The text is computed even when there is no storage service to receive
        /// it.
        /// </summary>
        private void IsSelectionChanged_EventHandler(object o, PropertyChangedEventArgs e)
        {
            var val = GetHistorySelection().ToString();
            storageService?.SetSettings("HistorySelection", val);
        }

        /// <summary>
        /// Rebuilds the four single-force properties for the paddle recorded in oneForcePaddle.
        /// Inner paddles read the adduction sets and count, and outer paddles read the abduction
        /// ones. Left paddles compare against each set's Left value and pass false, while right
        /// paddles compare against Right and pass true. Any other paddle, or a test that is not
        /// one-force, clears all four.
        /// </summary>
        private void IsOneForceTest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsOneForceTest.Value)
            {
                switch (oneForcePaddle)
                {
                    case PaddleSide.InnerLeft:
                        // Reuses maxForce while its Force value equals the set's left side;
                        // otherwise builds a new one labelled Max.
                        PersonalBestForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MaxAdduction)
                            .Select(m =>
                            {
                                if (maxForce?.Force == null
                                    || maxForce.Force.Value != m.Left)
                                {
                                    maxForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max, false);
                                }
                                return maxForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        // A null baseline gives a blank view model with no tag or aggregator.
                        // Otherwise a mismatch builds an editable one, tagged as the adduction
                        // baseline.
                        BaselineForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.BaselineAdduction)
                            .Select(m =>
                            {
                                if (m == null)
                                {
                                    baselineForce = new ForceFullControlViewModel();
                                    return baselineForce;
                                }
                                if (baselineForce?.Force == null
                                    || baselineForce.Force.Value != m.Left)
                                {
                                    baselineForce = new ForceFullControlViewModel(m, string.Empty, false);
                                    baselineForce.IsEditable.Value = true;
                                    baselineForce.Tag              = "BaselineAdduction";
                                    baselineForce.EventAggregator  = eventAggregator;
                                }
                                return baselineForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MovingAverageAdduction)
                            .Select(m =>
                            {
                                if (avgForce?.Force == null
                                    || avgForce.Force.Value != m.Left)
                                {
                                    avgForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg, false);
                                }
                                return avgForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        // Two-way sync with the adduction count, so this property and
                        // MovingAverageAdductionTestCount edit the same context value.
                        MovingAverageForceTestCount = groinBarTestHistoryContext
                            .ToReactivePropertyAsSynchronized(t => t.MovingAverageAdductionCount);
                        break;
                    // Same three pipelines as InnerLeft, but they compare against and show the
                    // right side.
                    case PaddleSide.InnerRight:
                        PersonalBestForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MaxAdduction)
                            .Select(m =>
                            {
                                if (maxForce?.Force == null
                                    || maxForce.Force.Value != m.Right)
                                {
                                    maxForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max, true);
                                }
                                return maxForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        BaselineForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.BaselineAdduction)
                            .Select(m =>
                            {
                                if (m == null)
                                {
                                    baselineForce = new ForceFullControlViewModel();
                                    return baselineForce;
                                }
                                if (baselineForce?.Force == null
                                    || baselineForce.Force.Value != m.Right)
                                {
                                    baselineForce = new ForceFullControlViewModel(m, string.Empty, true);
                                    baselineForce.IsEditable.Value = true;
                                    baselineForce.Tag              = "BaselineAdduction";
                                    baselineForce.EventAggregator  = eventAggregator;
                                }
                                return baselineForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MovingAverageAdduction)
                            .Select(m =>
                            {
                                if (avgForce?.Force == null
                                    || avgForce.Force.Value != m.Right)
                                {
                                    avgForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg, true);
                                }
                                return avgForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForceTestCount = groinBarTestHistoryContext
                            .ToReactivePropertyAsSynchronized(t => t.MovingAverageAdductionCount);
                        break;
                    // Outer paddles switch to the abduction sets, the abduction count and the
                    // BaselineAbduction tag, here on the left side.
                    case PaddleSide.OuterLeft:
                        PersonalBestForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MaxAbduction)
                            .Select(m =>
                            {
                                if (maxForce?.Force == null
                                    || maxForce.Force.Value != m.Left)
                                {
                                    maxForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max, false);
                                }
                                return maxForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        BaselineForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.BaselineAbduction)
                            .Select(m =>
                            {
                                if (m == null)
                                {
                                    baselineForce = new ForceFullControlViewModel();
                                    return baselineForce;
                                }
                                if (baselineForce?.Force == null
                                    || baselineForce.Force.Value != m.Left)
                                {
                                    baselineForce = new ForceFullControlViewModel(m, string.Empty, false);
                                    baselineForce.IsEditable.Value = true;
                                    baselineForce.Tag              = "BaselineAbduction";
                                    baselineForce.EventAggregator  = eventAggregator;
                                }
                                return baselineForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MovingAverageAbduction)
                            .Select(m =>
                            {
                                if (avgForce?.Force == null
                                    || avgForce.Force.Value != m.Left)
                                {
                                    avgForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg, false);
                                }
                                return avgForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForceTestCount = groinBarTestHistoryContext
                            .ToReactivePropertyAsSynchronized(t => t.MovingAverageAbductionCount);
                        break;
                    // Abduction sets, right side.
                    case PaddleSide.OuterRight:
                        PersonalBestForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MaxAbduction)
                            .Select(m =>
                            {
                                if (maxForce?.Force == null
                                    || maxForce.Force.Value != m.Right)
                                {
                                    maxForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Max, true);
                                }
                                return maxForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        BaselineForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.BaselineAbduction)
                            .Select(m =>
                            {
                                if (m == null)
                                {
                                    baselineForce = new ForceFullControlViewModel();
                                    return baselineForce;
                                }
                                if (baselineForce?.Force == null
                                    || baselineForce.Force.Value != m.Right)
                                {
                                    baselineForce = new ForceFullControlViewModel(m, string.Empty, true);
                                    baselineForce.IsEditable.Value = true;
                                    baselineForce.Tag              = "BaselineAbduction";
                                    baselineForce.EventAggregator  = eventAggregator;
                                }
                                return baselineForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForce = groinBarTestHistoryContext
                            .ObserveProperty(t => t.MovingAverageAbduction)
                            .Select(m =>
                            {
                                if (avgForce?.Force == null
                                    || avgForce.Force.Value != m.Right)
                                {
                                    avgForce = new ForceFullControlViewModel(m, Prirarel.RalriVex.GroinBar.Properties.Resources.Avg, true);
                                }
                                return avgForce;
                            })
                            .ToReadOnlyReactiveProperty();
                        MovingAverageForceTestCount = groinBarTestHistoryContext
                            .ToReactivePropertyAsSynchronized(t => t.MovingAverageAbductionCount);
                        break;
                    // A one-force test with a paddle side not listed above clears the single-force
                    // properties, as a test that is not one-force would.
                    default:
                        PersonalBestForce = null;
                        BaselineForce = null;
                        MovingAverageForce = null;
                        MovingAverageForceTestCount = null;
                        break;
                }
            }
            else
            {
                PersonalBestForce = null;
                BaselineForce = null;
                MovingAverageForce = null;
                MovingAverageForceTestCount = null;
            }

            // The setters are plain auto-properties, so change notification for all four is raised
            // here after every branch, including when they were cleared.
            RaisePropertyChanged(nameof(PersonalBestForce));
            RaisePropertyChanged(nameof(BaselineForce));
            RaisePropertyChanged(nameof(MovingAverageForce));
            RaisePropertyChanged(nameof(MovingAverageForceTestCount));
        }
        /// <summary>
        /// Stores the flag's text form, True or False, under UseNextTestAsBaseline; nothing is
        /// written when there is no storage service.
        /// </summary>
        private void UseNextTestAsBaseLineChanged_EventHandler(object o, PropertyChangedEventArgs e)
        {
            var val = UseNextTestAsBaseline.Value.ToString();
            storageService?.SetSettings("UseNextTestAsBaseline", val);
        }
    }
}
