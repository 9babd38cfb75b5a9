/*
 * Holds an athlete's NordBord test histories, each carrying one ForceSet, and derives a maximum, a
 * moving average and a baseline from them, copying one of these into Featured. Unlike the
 * groin-bar context, the featured value is chosen in a PropertyChanged handler keyed on property
 * names: selection flags, or changes to Max, Baseline or MovingAverageCount, pick the source.
 * Collection edits run NotifyProperties, which resets the count and re-raises every derived
 * property, and a LogoutEvent clears the state.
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
    public class NordBordTestHistoryContext : BaseTestHistoryContext
    {
        private readonly IEventAggregator eventAggregator;
        private readonly INordBordService nordBordService;

        private ObservableCollection<NordBordAthleteTestHistory> testHistories;
        private int movingAverageCount;
        /// <summary>
        /// Null max and movingAverage make their getters compute from the histories; baseline
        /// starts as an empty ForceSet, and featured stays null until the handler assigns it.
        /// </summary>
        private ForceSet max;
        private ForceSet movingAverage;
        private ForceSet baseline;
        private ForceSet featured;

        public NordBordTestHistoryContext(
            IEventAggregator eventAggregator
            , IStorageService storageService
            , INordBordService nordBordService) :
            base(storageService, eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.nordBordService = nordBordService;

            testHistories = new ObservableCollection<NordBordAthleteTestHistory>();
            TestHistories.CollectionChanged += TestHistories_CollectionChanged;
            baseline = new ForceSet();
            PropertyChanged += PropertyChanged_EventHandler;

            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(Clear);
        }

        ~NordBordTestHistoryContext() 
        {
            PropertyChanged -= PropertyChanged_EventHandler;
            TestHistories.CollectionChanged -= TestHistories_CollectionChanged;
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(Clear);
        }

        public ObservableCollection<NordBordAthleteTestHistory> TestHistories
        {
            get => testHistories;
            set => SetProperty(ref testHistories, value, NotifyProperties);
        }

        /// <summary>
        /// Builds a fresh snapshot of each history's ForceSet on every read; null histories give an
        /// empty collection.
        /// </summary>
        public ReadOnlyObservableCollection<ForceSet> TestHistoryForceSets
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
                            return h.ForceSet;
                        }
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Without a stored value, keeps the greatest history ForceSet by the &gt; operator,
        /// starting from ForceSet.Zero. Only null or a larger value is stored; otherwise a warning
        /// is logged. A stored change reaches Featured through the handler's Max case.
        /// </summary>
        public ForceSet Max
        {
            get => max ?? testHistories?.Aggregate(ForceSet.Zero, (a, b) => a > b.ForceSet ? a : b.ForceSet) ?? ForceSet.Zero;
            set
            {
                if (value == null || value > max)
                {
                    SetProperty(ref max, value);
                }
                else
                {
                    Log.Warning($"Value {value} is less than current Max {max}, therefore new value is not assigned.");
                }
            }
        }

        /// <summary>
        /// A stored value wins; otherwise TestHistoryForceSets is averaged over MovingAverageCount,
        /// falling back to Zero. Setting it does not update Featured, since the handler has no
        /// MovingAverage case.
        /// </summary>
        public ForceSet MovingAverage
        {
            get => movingAverage ?? ForceSet.GetAverage(TestHistoryForceSets, MovingAverageCount, false) ?? ForceSet.Zero;
            set => SetProperty(ref movingAverage, value);
        }

        /// <summary>
        /// Raising MovingAverage and Featured here only notifies listeners; Featured itself is
        /// reassigned by the handler's MovingAverageCount case.
        /// </summary>
        public int MovingAverageCount
        {
            get => movingAverageCount;
            set => SetProperty(ref movingAverageCount, value, () =>
            {
                RaisePropertyChanged(nameof(MovingAverage));
                RaisePropertyChanged(nameof(Featured));
            });
        }

        public ForceSet Baseline
        {
            get => baseline;
            set => SetProperty(ref baseline, value);
        }

        public ForceSet Featured
        {
            get => featured;
            private set => SetProperty(ref featured, value);
        }

        /// <summary>
        /// Clearing the collection already runs NotifyProperties. The null assignments then restore
        /// the computed Max and MovingAverage, and a null Baseline is copied into Featured when
        /// Baseline is selected.
        /// </summary>
        public override void Clear()
        {
            TestHistories?.Clear();
            RaisePropertyChanged(nameof(TestHistories));

            Baseline = null;
            Max = null;
            MovingAverage = null;
            MovingAverageCount = 0;

            base.Clear();
        }

        /// <summary>
        /// The service returns the baseline ForceSet directly; null becomes an empty set with ID
        /// "Baseline", so the result is never null on success. Cancellation is logged and returns
        /// null without touching Baseline.
        /// </summary>
        public async Task<ForceSet> GetTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, bool forceDownload = false)
        {
            try
            {
                var groupedTestBaseline = forceDownload ?
                    await nordBordService.DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId) :
                    await nordBordService.RetrieveTestBaselineFromCache(teamRegion, athleteId, testTypeId);

                Baseline = groupedTestBaseline ?? new ForceSet() { ID = "Baseline" };
                return Baseline;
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

        internal override void NotifyFeatured() => RaisePropertyChanged(nameof(Featured));

        internal override void NotifyBaseline() => RaisePropertyChanged(nameof(Baseline));

        /// <summary>
        /// Each case fires only for its property name and, where it has a when clause, only if that
        /// group is selected; the first two sections each share one body across two labels. Names
        /// not listed, including Featured itself, are ignored, so assigning Featured cannot loop
        /// back here.
        /// </summary>
        private void PropertyChanged_EventHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsPersonalBestSelected) when IsPersonalBestSelected:
                case nameof(Max) when IsPersonalBestSelected: Featured = Max; break;
                case nameof(IsBaselineSelected) when IsBaselineSelected:
                case nameof(Baseline) when IsBaselineSelected: Featured = Baseline; break;
                case nameof(MovingAverageCount):
                case nameof(IsMovingAverageSelected):
                    {
                        if (IsMovingAverageSelected)
                        {
                            Featured = MovingAverage;
                        }
                    }
                    break;
            }
        }

        private void TestHistories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TestHistories));
            NotifyProperties();
        }

        /// <summary>
        /// Sets the count to the number of histories, then raises every derived property. Raising
        /// MovingAverageCount, Max and Baseline also reaches the handler, which refreshes Featured
        /// for the selected group.
        /// </summary>
        private void NotifyProperties()
        {
            MovingAverageCount = testHistories?.Count ?? 0;
            RaisePropertyChanged(nameof(TestHistoryForceSets));
            RaisePropertyChanged(nameof(MovingAverage));
            RaisePropertyChanged(nameof(MovingAverageCount));
            RaisePropertyChanged(nameof(Max));
            RaisePropertyChanged(nameof(Baseline));
            RaisePropertyChanged(nameof(Featured));
        }
    }
}
