/*
 * Keeps selection state shared with the bound view: which featured group is chosen and whether the
 * next test becomes the baseline. The three Is...Selected booleans are radio-style views over the
 * single SelectedFeaturedGroup value, with no fields of their own; setting one to true changes the
 * group, and each setter re-announces all four so bound controls stay in step. Initialize loads
 * both values from stored settings, and Clear, which runs on LogoutEvent, resets them. Derived
 * classes supply NotifyFeatured and NotifyBaseline.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Contexts
{
    public abstract class BaseTestHistoryContext : BindableBase
    {
        private readonly IStorageService storageService;
        private readonly IEventAggregator eventAggregator;

        private bool useNextTestAsBaseline;

        private FeaturedGroup selectedFeaturedGroup;

        /// <summary>
        /// Used for Notifiying the ViewModel to update (cause of MVVM limitation)
        /// </summary>
        internal abstract void NotifyFeatured();

        /// <summary>
        /// Used for Notifiying the ViewModel to update (cause of MVVM limitation)
        /// </summary>
        internal abstract void NotifyBaseline();

        public BaseTestHistoryContext(IStorageService storageService, IEventAggregator eventAggregator) 
            : this()
        {
            this.storageService = storageService;
            this.eventAggregator = eventAggregator;
            // Subscribing Clear here means a logout resets the group to Nothing and turns the
            // baseline flag off.
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(Clear);
        }

        private BaseTestHistoryContext()
        {

        }

        ~BaseTestHistoryContext()
        {
            // If a null aggregator was passed to the constructor, the null-conditional skips the
            // unsubscribe.
            this.eventAggregator?.GetEvent<LogoutEvent>().Unsubscribe(Clear);
        }
        

        public bool UseNextTestAsBaseline
        {
            get => this.useNextTestAsBaseline;
            set => SetProperty(ref this.useNextTestAsBaseline, value);
        }

        public FeaturedGroup SelectedFeaturedGroup
        {
            get => this.selectedFeaturedGroup;
            // The callback runs only when the group actually changes, so the derived booleans are
            // re-announced then; switching from Baseline to MovingAverage, for example, flips two
            // of them.
            set => SetProperty(ref this.selectedFeaturedGroup, value, () =>
            {
                // Notify that the values have changed.
                RaisePropertyChanged(nameof(this.IsBaselineSelected));
                RaisePropertyChanged(nameof(this.IsMovingAverageSelected));
                RaisePropertyChanged(nameof(this.IsPersonalBestSelected));
            });
        }

        public bool IsPersonalBestSelected
        {
            get => this.SelectedFeaturedGroup == FeaturedGroup.PersonalBest;
            set
            {
                // Setting false does not clear the group: unchecking IsPersonalBestSelected while
                // PersonalBest is chosen leaves it chosen, and the notifications below push the
                // unchanged true back to the binding.
                if (value)
                {
                    this.SelectedFeaturedGroup = FeaturedGroup.PersonalBest;
                }
                // Notify that the values may have changed. (always notify, because mvvm syncing doesn't notify it)
                RaisePropertyChanged(nameof(this.IsPersonalBestSelected));
                RaisePropertyChanged(nameof(this.IsBaselineSelected));
                RaisePropertyChanged(nameof(this.IsMovingAverageSelected));
                RaisePropertyChanged(nameof(this.SelectedFeaturedGroup));
            }
        }

        public bool IsBaselineSelected
        {
            get => this.SelectedFeaturedGroup == FeaturedGroup.Baseline;
            set
            {
                if (value)
                {
                    this.SelectedFeaturedGroup = FeaturedGroup.Baseline;
                }
                // Notify that the values may have changed. (always notify, because mvvm syncing doesn't notify it)
                RaisePropertyChanged(nameof(this.IsPersonalBestSelected));
                RaisePropertyChanged(nameof(this.IsBaselineSelected));
                RaisePropertyChanged(nameof(this.IsMovingAverageSelected));
                RaisePropertyChanged(nameof(this.SelectedFeaturedGroup));
            }
        }

        public bool IsMovingAverageSelected
        {
            get => this.SelectedFeaturedGroup == FeaturedGroup.MovingAverage;
            set
            {
                if (value)
                {
                    this.SelectedFeaturedGroup = FeaturedGroup.MovingAverage;
                }
                // Notify that the values may have changed. (always notify, because mvvm syncing doesn't notify it)
                RaisePropertyChanged(nameof(this.IsPersonalBestSelected));
                RaisePropertyChanged(nameof(this.IsBaselineSelected));
                RaisePropertyChanged(nameof(this.IsMovingAverageSelected));
                RaisePropertyChanged(nameof(this.SelectedFeaturedGroup));
            }
        }

        public virtual void Clear()
        {
            // Nothing makes all three booleans false.
            this.SelectedFeaturedGroup = FeaturedGroup.Nothing;

            // If the group was already Nothing, SetProperty raises nothing, so these explicit
            // notifications still refresh the bindings.
            RaisePropertyChanged(nameof(this.IsPersonalBestSelected));
            RaisePropertyChanged(nameof(this.IsBaselineSelected));
            RaisePropertyChanged(nameof(this.IsMovingAverageSelected));
            RaisePropertyChanged(nameof(this.SelectedFeaturedGroup));

            this.UseNextTestAsBaseline = false;
        }

        /// <summary>
        /// Used to Notify anything subscribed that this object has updated its values.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        public async Task Initialize()
        {
            // Without a storage service nothing is loaded and the current values stay.
            if(this.storageService == null)
            {
                return;
            }

            // A null result (setting absent or stored as null) leaves UseNextTestAsBaseline
            // unchanged.
            var useNextTest = await storageService?.RetrieveSettingAsync<bool?>("UseNextTestAsBaseline");
            if(useNextTest.HasValue)
            {
                this.UseNextTestAsBaseline = useNextTest.Value;
            }

            // A null or unrecognised stored string makes Enum.TryParse fail and leaves the
            // selection unchanged; a matching name such as "Baseline" is assigned through the
            // property, so change notifications fire.
            if (Enum.TryParse(await storageService?.RetrieveSettingAsync<string>("HistorySelection"), out FeaturedGroup value))
            {
                this.SelectedFeaturedGroup = value;
            }
        }
    }
}
