/*
 * Connects a view to NordBordTestHistoryContext. It keeps the moving-average count, the
 * next-test-as-baseline flag and three selection flags synchronized both ways with the context. It
 * also turns the context's Max, Baseline and MovingAverage values into
 * ForceSetFullControlViewModel instances, which are cached and rebuilt only when a side's value
 * changes. Changes to the selection flags and the baseline flag are written to the storage
 * service. InitializeCommand runs the context's initialization until it has completed once. The
 * parameterless constructor builds only the command and leaves every reactive property null.
 */
namespace Prirarel.RalriVex.NordBord.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reactive.Linq;
    using System.Windows.Input;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Reactive.Bindings;
    using Reactive.Bindings.Extensions;
    using Prirarel.RalriVex.Core.Contexts;
    using Prirarel.RalriVex.Core.Events;
    using Prirarel.RalriVex.Core.Models;
    using Prirarel.RalriVex.Core.Services;
    using Prirarel.RalriVex.NordBord.Properties;

    internal class HistoryControlViewModel : BindableBase
    {
        private readonly NordBordTestHistoryContext testHistoryContext;
        private readonly IEventAggregator eventAggregator;
        private readonly IStorageService storageService;
        /// <summary>
        /// Becomes true only after the context's Initialize has completed, which disables further
        /// runs of InitializeCommand.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// These cached child view models are handed out again on later emissions whose left and
        /// right values are unchanged, so the view keeps the same instance.
        /// </summary>
        private ForceSetFullControlViewModel max;
        private ForceSetFullControlViewModel avg;
        private ForceSetFullControlViewModel baseline;

        public HistoryControlViewModel()
        {
            this.isInitialized = false;
            this.InitializeCommand = new DelegateCommand(this.Initialize, this.CanInitialize);
        }

        public HistoryControlViewModel(NordBordTestHistoryContext testHistoryContext, IStorageService storageService, IEventAggregator eventAggregator)
            : this()
        {
            this.testHistoryContext = testHistoryContext;
            this.storageService = storageService;
            this.eventAggregator = eventAggregator;

            this.MovingAverageTestCount = this.testHistoryContext
               .ToReactivePropertyAsSynchronized(t => t.MovingAverageCount);

            // Offers every count from zero up to the number of histories, so 5 histories give 0 to
            // 5, six choices. A new list is built each time the context raises a change for
            // TestHistories.
            this.AvailableTestCounts = this.testHistoryContext
                .ObserveProperty(t => t.TestHistories)
                .Select(th => new ObservableCollection<int>(Enumerable.Range(0, th.Count + 1)))
                .ToReadOnlyReactiveProperty();

            this.PersonalBestForceSet = this.testHistoryContext
                .ObserveProperty(t => t.Max, isPushCurrentValueAtFirst: true)
                .Select(m =>
                {
                    // A new view model is made when none is cached, when a side is missing, or
                    // when either cached side value differs from the incoming pair by !=.
                    if (this.max?.Left == null ||
                    this.max.Left.Value != m.Left ||
                    this.max?.Right == null ||
                    this.max.Right.Value != m.Right)
                    {
                        this.max = new ForceSetFullControlViewModel(m, Resources.Max);
                    }

                    return this.max;
                })
                .ToReadOnlyReactiveProperty();

            this.BaselineForceSet = this.testHistoryContext
                .ObserveProperty(t => t.Baseline, true)
                .Select(m =>
                {
                    // A null baseline yields a model-less placeholder, still tagged and wired to
                    // the aggregator, and a new one is created on each null emission.
                    if (m == null)
                    {
                        this.baseline = new ForceSetFullControlViewModel { Tag = "Baseline", EventAggregator = this.eventAggregator };
                        return this.baseline;
                    }

                    if (this.baseline?.Left == null ||
                        this.baseline.Left.Value != m.Left ||
                        this.baseline?.Right == null ||
                        this.baseline.Right.Value != m.Right)
                    {
                        // The baseline gets an empty id and is made editable. Setting a side then
                        // reaches SetLeftHelper or SetRightHelper, which publish BaselineEvent
                        // because of the Baseline tag.
                        this.baseline = new ForceSetFullControlViewModel(m, string.Empty) { Tag = "Baseline", EventAggregator = this.eventAggregator };
                        this.baseline.IsEditable.Value = true;
                    }

                    return this.baseline;
                })
                .ToReadOnlyReactiveProperty();

            // Moving-average emissions use the same reuse check as Max, with the Avg resource as
            // the id.
            this.MovingAverageForceSet = this.testHistoryContext
                .ObserveProperty(t => t.MovingAverage)
                .Select(m =>
                {
                    if (this.avg?.Left == null ||
                    this.avg.Left.Value != m.Left ||
                    this.avg?.Right == null ||
                    this.avg.Right.Value != m.Right)
                    {
                        this.avg = new ForceSetFullControlViewModel(m, Resources.Avg);
                    }

                    return this.avg;
                })
                .ToReadOnlyReactiveProperty();

            this.UseNextTestAsBaseline = this.testHistoryContext.ToReactivePropertyAsSynchronized(w => w.UseNextTestAsBaseline);
            // Each change of the synchronized flag is saved to storage.
            this.UseNextTestAsBaseline.PropertyChanged += this.UseNextTestAsBaseLineChanged_EventHandler;

            this.IsPersonalBestSelected = this.testHistoryContext.ToReactivePropertyAsSynchronized(c => c.IsPersonalBestSelected);
            // All three selection flags share one handler, which saves the context's combined
            // SelectedFeaturedGroup rather than the single flag that changed.
            this.IsPersonalBestSelected.PropertyChanged += this.IsSelectionChanged_EventHandler;

            this.IsBaselineSelected = this.testHistoryContext.ToReactivePropertyAsSynchronized(c => c.IsBaselineSelected);
            this.IsBaselineSelected.PropertyChanged += this.IsSelectionChanged_EventHandler;

            this.IsMovingAverageSelected = this.testHistoryContext.ToReactivePropertyAsSynchronized(c => c.IsMovingAverageSelected);
            this.IsMovingAverageSelected.PropertyChanged += this.IsSelectionChanged_EventHandler;
        }

        /// <summary>
        /// The null checks cover instances made with the parameterless constructor, where no
        /// properties or handlers were created.
        /// </summary>
        ~HistoryControlViewModel()
        {
            if (this.UseNextTestAsBaseline != null)
            {
                this.UseNextTestAsBaseline.PropertyChanged -= this.UseNextTestAsBaseLineChanged_EventHandler;
            }

            if (this.IsPersonalBestSelected != null)
            {
                this.IsPersonalBestSelected.PropertyChanged -= this.IsSelectionChanged_EventHandler;
            }

            if (this.IsBaselineSelected != null)
            {
                this.IsBaselineSelected.PropertyChanged -= this.IsSelectionChanged_EventHandler;
            }

            if (this.IsMovingAverageSelected != null)
            {
                this.IsMovingAverageSelected.PropertyChanged -= this.IsSelectionChanged_EventHandler;
            }
        }

        public ReactiveProperty<bool> UseNextTestAsBaseline { get; private set; }

        public ReactiveProperty<int> MovingAverageTestCount { get; private set; }

        public ReadOnlyReactiveProperty<ObservableCollection<int>> AvailableTestCounts { get; private set; }

        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> PersonalBestForceSet { get; private set; }

        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> BaselineForceSet { get; private set; }

        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> MovingAverageForceSet { get; private set; }

        public ReactiveProperty<bool> IsPersonalBestSelected { get; private set; }

        public ReactiveProperty<bool> IsBaselineSelected { get; private set; }

        public ReactiveProperty<bool> IsMovingAverageSelected { get; private set; }

        public ICommand InitializeCommand { get; private set; }

        private bool CanInitialize()
        {
            return !this.isInitialized;
        }

        /// <summary>
        /// If the context's Initialize throws, isInitialized stays false and the command can be run
        /// again.
        /// </summary>
        private async void Initialize()
        {
            if (this.CanInitialize())
            {
                await this.testHistoryContext.Initialize();
                this.isInitialized = true;
            }
        }

        private void IsSelectionChanged_EventHandler(object o, PropertyChangedEventArgs e)
        {
            // The selection is read from the context after the two-way sync has written the new
            // flag value, and it is stored by its ToString text.
            String value = this.GetHistorySelection().ToString();
            if (this.storageService != null)
            {
                // The value is saved under the "HistorySelection" settings key. Without a storage
                // service the change is not persisted.
                this.storageService.SetSettings("HistorySelection", value);
            }
        }

        private FeaturedGroup GetHistorySelection()
        {
            return this.testHistoryContext.SelectedFeaturedGroup;
        }

        private void UseNextTestAsBaseLineChanged_EventHandler(object o, PropertyChangedEventArgs e)
        {
            if (this.storageService != null)
            {
                // The flag is stored as the text of bool.ToString, "True" or "False", under the
                // "UseNextTestAsBaseline" key.
                this.storageService.SetSettings("UseNextTestAsBaseline", this.UseNextTestAsBaseline.Value.ToString());
            }
        }
    }
}
