/*
 * Keeps an athlete's groin-bar test histories and derives a baseline, a maximum and a moving
 * average for two directions: adduction from each history's InnerForceSet and abduction from its
 * OuterForceSet. For each direction, one of these is copied into a featured value according to
 * SelectedFeaturedGroup. Collection edits and a replaced collection run NotifyProperties, which
 * resets the moving-average counts, raises change notifications and recomputes both featured
 * values. Setting any baseline, max or moving-average value recomputes the featured value for its
 * own direction. Baselines come from the groin-bar service's cache or a forced download, and a
 * LogoutEvent clears everything.
 */
using Prism.Events;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Contexts
{
    public class GroinBarTestHistoryContext : BaseTestHistoryContext
    {
        private readonly IGroinBarService groinBarService;
        private readonly IEventAggregator eventAggregator;

        private ObservableCollection<GroinBarAthleteTestHistory> testHistories;
        private ForceSet baselineAdduction, baselineAbduction;
        /// <summary>
        /// Null means no explicit value, so the Max getters compute the largest force set from the
        /// histories instead.
        /// </summary>
        private ForceSet maxAdduction, maxAbduction;
        /// <summary>
        /// Likewise, a null value makes the moving-average getters average the histories over the
        /// number held in the matching count field.
        /// </summary>
        private ForceSet movingAverageAdduction, movingAverageAbduction;
        private int movingAverageAdductionCount, movingAverageAbductionCount;
        /// <summary>
        /// Hold the values last chosen by UpdateFeaturedAdduction and UpdateFeaturedAbduction; both
        /// start at ForceSet.Zero.
        /// </summary>
        private ForceSet featuredAdduction, featuredAbduction;

        public GroinBarTestHistoryContext(
            IGroinBarService groinBarService
            , IEventAggregator eventAggregator
            , IStorageService storageService) :
            base(storageService, eventAggregator)
        {
            this.groinBarService = groinBarService;
            this.eventAggregator = eventAggregator;

            // Baselines start as empty force sets rather than null, while the max and
            // moving-average fields stay null so their getters derive values from the histories.
            baselineAdduction = new ForceSet();
            baselineAbduction = new ForceSet();

            featuredAdduction = ForceSet.Zero;

            featuredAbduction = ForceSet.Zero;

            // Listening to its own PropertyChanged lets a change of SelectedFeaturedGroup
            // recompute both featured values.
            PropertyChanged += PropertyChanged_EventHandler;

            testHistories = new ObservableCollection<GroinBarAthleteTestHistory>();
            TestHistories.CollectionChanged += TestHistories_CollectionChanged;

            // Logging out wipes all state through Clear; the finalizer removes this subscription
            // and both handlers.
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(Clear);
        }

        ~GroinBarTestHistoryContext()
        {
            PropertyChanged -= PropertyChanged_EventHandler;
            TestHistories.CollectionChanged -= TestHistories_CollectionChanged;
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(Clear);
        }

        public ObservableCollection<GroinBarAthleteTestHistory> TestHistories
        {
            get => testHistories;
            set => SetProperty(ref testHistories, value, NotifyProperties);
        }

        /// <summary>
        /// Builds a new snapshot of each history's InnerForceSet on every read, so it does not
        /// follow later collection edits; a null collection yields an empty one, and three
        /// histories give three force sets in the same order.
        /// </summary>
        public ReadOnlyObservableCollection<ForceSet> TestHistoryAdductionForceSets
        {
            get
            {
                if (testHistories == null)
                {
                    return new ReadOnlyObservableCollection<ForceSet>(new ObservableCollection<ForceSet>());
                }

                return new ReadOnlyObservableCollection<ForceSet>(
                    new ObservableCollection<ForceSet>(
                        testHistories.Select(h =>
                        {
                            return h.InnerForceSet;
                        }
                        )
                    )
                );
            }
        }
      
        /// <summary>
        /// Same snapshot as the adduction list, built from each history's OuterForceSet instead.
        /// </summary>
        public ReadOnlyObservableCollection<ForceSet> TestHistoryAbductionForceSets
        {
            get
            {
                if (testHistories == null)
                {
                    return new ReadOnlyObservableCollection<ForceSet>(new ObservableCollection<ForceSet>());
                }

                return new ReadOnlyObservableCollection<ForceSet>(
                    new ObservableCollection<ForceSet>(
                        testHistories.Select(h =>
                        {
                            return h.OuterForceSet;
                        }
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Replacing a baseline recomputes the featured adduction, which shows this value when the
        /// Baseline group is selected.
        /// </summary>
        public ForceSet BaselineAdduction
        {
            get => baselineAdduction;
            set => SetProperty(ref baselineAdduction, value, () => UpdateFeaturedAdduction());
        }

        public ForceSet BaselineAbduction
        {
            get => baselineAbduction;
            set => SetProperty(ref baselineAbduction, value, () => UpdateFeaturedAbduction());
        }

        /// <summary>
        /// Without a stored value, folds over the histories starting from ForceSet.Zero and keeps
        /// whichever operand compares greater, so inner sets ordered A &lt; C &lt; B give B, and an
        /// empty or null list gives Zero. The setter stores only null, which restores the computed
        /// result, or a value greater than the stored one; anything else is logged and dropped.
        /// </summary>
        public ForceSet MaxAdduction
        {
            get => maxAdduction ?? testHistories?.Aggregate(ForceSet.Zero, (a, b) => a > b.InnerForceSet ? a : b.InnerForceSet) ?? ForceSet.Zero;
            set
            {
                if (value == null || value > maxAdduction)
                {
                    SetProperty(ref maxAdduction, value, () => UpdateFeaturedAdduction());
                }
                else
                {
                    Log.Warning($"Value {value} is less than current Max Adduction {maxAdduction}, therefore new value is not assigned.");
                }
            }
        }

        /// <summary>
        /// Abduction twin of MaxAdduction, comparing each history's OuterForceSet.
        /// </summary>
        public ForceSet MaxAbduction
        {
            get => maxAbduction ?? testHistories?.Aggregate(ForceSet.Zero, (a, b) => a > b.OuterForceSet ? a : b.OuterForceSet) ?? ForceSet.Zero;
            set
            {
                if (value == null || value > maxAbduction)
                {
                    SetProperty(ref maxAbduction, value, () => UpdateFeaturedAbduction());
                }
                else
                {
                    Log.Warning($"Value {value} is less than current Max Abduction {maxAbduction}, therefore new value is not assigned.");
                }
            }
        }

        /// <summary>
        /// A stored value wins; otherwise ForceSet.GetAverage averages the adduction sets over
        /// MovingAverageAdductionCount, and a null result becomes Zero.
        /// </summary>
        public ForceSet MovingAverageAdduction
        {
            get => movingAverageAdduction ?? ForceSet.GetAverage(TestHistoryAdductionForceSets, MovingAverageAdductionCount, false) ?? ForceSet.Zero;
            set => SetProperty(ref movingAverageAdduction, value, () => UpdateFeaturedAdduction());
        }

        public ForceSet MovingAverageAbduction
        {
            get => movingAverageAbduction ?? ForceSet.GetAverage(TestHistoryAbductionForceSets, MovingAverageAbductionCount, false) ?? ForceSet.Zero;
            set => SetProperty(ref movingAverageAbduction, value, () => UpdateFeaturedAbduction());
        }

        /// <summary>
        /// The count feeds the derived average, so a change re-raises MovingAverageAdduction and
        /// recomputes the featured adduction.
        /// </summary>
        public int MovingAverageAdductionCount
        {
            get => movingAverageAdductionCount;
            set => SetProperty(ref movingAverageAdductionCount, value, () =>
            {
                RaisePropertyChanged(nameof(MovingAverageAdduction));
                UpdateFeaturedAdduction();
            });
        }

        public int MovingAverageAbductionCount
        {
            get => movingAverageAbductionCount;
            set => SetProperty(ref movingAverageAbductionCount, value, () =>
            {
                RaisePropertyChanged(nameof(MovingAverageAbduction));
                UpdateFeaturedAbduction();
            });
        }

        /// <summary>
        /// Only UpdateFeaturedAdduction assigns this value.
        /// </summary>
        public ForceSet FeaturedAdduction
        {
            get => featuredAdduction;
            private set => SetProperty(ref featuredAdduction, value);
        }

        public ForceSet FeaturedAbduction
        {
            get => featuredAbduction;
            private set => SetProperty(ref featuredAbduction, value);
        }

        /// <summary>
        /// Clearing the collection fires CollectionChanged, which already zeroes the counts through
        /// NotifyProperties. The baselines are nulled through their fields, so no featured value is
        /// recomputed until the Max, moving-average and count setters below run. Those setters
        /// accept null and recompute the featured values, so a Baseline selection then features
        /// Zero.
        /// </summary>
        public override void Clear()
        {
            TestHistories?.Clear();
            RaisePropertyChanged(nameof(TestHistories));
            RaisePropertyChanged(nameof(TestHistoryAbductionForceSets));
            RaisePropertyChanged(nameof(TestHistoryAdductionForceSets));

            baselineAbduction = null;
            RaisePropertyChanged(nameof(BaselineAbduction));
            baselineAdduction = null;
            RaisePropertyChanged(nameof(BaselineAdduction));
            MaxAbduction = null;
            MaxAdduction = null;
            MovingAverageAbduction = null;
            MovingAverageAdduction = null;
            MovingAverageAbductionCount = 0;
            MovingAverageAdductionCount = 0;

            base.Clear();
        }

        /// <summary>
        /// forceDownload chooses a fresh download over the cached copy. A missing baseline still
        /// sets empty, ID-tagged force sets, so both baselines are replaced either way. Otherwise
        /// the inner left/right forces form adduction and the outer ones form abduction.
        /// Cancellation is logged and yields null with the properties unchanged; other exceptions
        /// propagate to the caller.
        /// </summary>
        public async Task<AthleteTestBaseline> GetTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, bool forceDownload = false)
        {
            try
            {
                var testBaseline = forceDownload ?
                    await groinBarService.DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId, testPositionId) :
                    await groinBarService.RetrieveTestBaselineFromCache(teamRegion, athleteId, testTypeId, testPositionId);

                if (testBaseline == null)
                {
                    BaselineAdduction = new ForceSet() { ID = "BaselineAdduction" };
                    BaselineAbduction = new ForceSet() { ID = "BaselineAbduction" };
                }
                else 
                {
                    BaselineAdduction = new ForceSet(testBaseline.InnerLeftForce, testBaseline.InnerRightForce, "BaselineAdduction");
                    BaselineAbduction = new ForceSet(testBaseline.OuterLeftForce, testBaseline.OuterRightForce, "BaselineAbduction");
                }

                return testBaseline;
            }
            catch (TaskCanceledException ex)
            {
                Log.Information(ex, "{GetTestBaselineAsync} Cancelled:", nameof(GetTestBaselineAsync));
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "{GetTestBaselineAsync} Cancelled:", nameof(GetTestBaselineAsync));
            }

            return null;
        }

        /// <summary>
        /// Recomputes both featured values from the current selection.
        /// </summary>
        internal override void NotifyFeatured() 
        {  
            UpdateFeaturedAdduction();
            UpdateFeaturedAbduction();
        }

        /// <summary>
        /// Only re-raises change notifications; the baseline values themselves stay as they are.
        /// </summary>
        internal override void NotifyBaseline()
        {
            RaisePropertyChanged(nameof(BaselineAbduction));
            RaisePropertyChanged(nameof(BaselineAdduction));
        }

        private void PropertyChanged_EventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedFeaturedGroup))
            {
                UpdateFeaturedAdduction();
                UpdateFeaturedAbduction();
            }
        }

        private void TestHistories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TestHistories));
            NotifyProperties();
        }

        /// <summary>
        /// Runs after every collection edit and whenever TestHistories is replaced. It sets both
        /// moving-average counts to the history count, so the average covers all histories; five
        /// histories give a count of 5. It then raises the counts explicitly, because an unchanged
        /// count may raise nothing through its setter.
        /// </summary>
        private void NotifyProperties()
        {
            MovingAverageAdductionCount = testHistories?.Count ?? 0;
            MovingAverageAbductionCount = testHistories?.Count ?? 0;
            RaisePropertyChanged(nameof(MovingAverageAdductionCount));
            RaisePropertyChanged(nameof(MovingAverageAbductionCount));

            RaisePropertyChanged(nameof(MovingAverageAdduction));
            RaisePropertyChanged(nameof(MovingAverageAbduction));
            RaisePropertyChanged(nameof(MaxAdduction));
            RaisePropertyChanged(nameof(MaxAbduction));
            RaisePropertyChanged(nameof(BaselineAdduction));
            RaisePropertyChanged(nameof(BaselineAbduction));

            UpdateFeaturedAdduction();
            UpdateFeaturedAbduction();
        }

        /// <summary>
        /// Maps the selected group to its source: PersonalBest to MaxAdduction, Baseline to
        /// BaselineAdduction and MovingAverage to MovingAverageAdduction. A null source or an
        /// unlisted group features ForceSet.Zero.
        /// </summary>
        private void UpdateFeaturedAdduction()
        {
            switch (SelectedFeaturedGroup)
            {
                case FeaturedGroup.PersonalBest: FeaturedAdduction = MaxAdduction ?? ForceSet.Zero; break;
                case FeaturedGroup.Baseline: FeaturedAdduction = BaselineAdduction ?? ForceSet.Zero; break;
                case FeaturedGroup.MovingAverage: FeaturedAdduction = MovingAverageAdduction ?? ForceSet.Zero; break;
                default: FeaturedAdduction = ForceSet.Zero; break;
            }
        }

        /// <summary>
        /// Abduction twin of UpdateFeaturedAdduction, reading the abduction max, baseline and
        /// moving average.
        /// </summary>
        private void UpdateFeaturedAbduction()
        {
            switch (SelectedFeaturedGroup)
            {
                case FeaturedGroup.PersonalBest: FeaturedAbduction = MaxAbduction ?? ForceSet.Zero; break;
                case FeaturedGroup.Baseline: FeaturedAbduction = BaselineAbduction ?? ForceSet.Zero; break;
                case FeaturedGroup.MovingAverage: FeaturedAbduction = MovingAverageAbduction ?? ForceSet.Zero; break;
                default: FeaturedAbduction = ForceSet.Zero; break;
            }
        }
    }
}
