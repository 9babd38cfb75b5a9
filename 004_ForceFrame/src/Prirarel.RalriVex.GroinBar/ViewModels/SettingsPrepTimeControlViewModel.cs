/*
 * Lets the preparation time of the shared training context, in seconds, be changed with signed
 * step buttons and a button that writes 10. PrepTime stays in two-way sync with PrepTimeInSeconds,
 * and IsTrainingMode mirrors the context read-only. Both commands re-evaluate when either of these
 * values changes. Loaded forces one more evaluation once the view is shown.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    internal class SettingsPrepTimeControlViewModel : BindableBase {
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        public SettingsPrepTimeControlViewModel() {
            this.AddPrepTimeCommand = new DelegateCommand<double?>(this.AddPrepTime, this.CanAddPrepTime);
            this.SetToAutoPrepTimeCommand = new DelegateCommand(this.SetToAutoPrepTime, this.CanSetToAutoPrepTime);
            this.LoadedCommand = new DelegateCommand(this.Loaded);
        }

        public SettingsPrepTimeControlViewModel(GroinBarTrainingContext groinBarTrainingContext) : this() {
            this.groinBarTrainingContext = groinBarTrainingContext;

            this.IsTrainingMode = this.groinBarTrainingContext.ObserveProperty(t => t.IsTrainingMode).ToReadOnlyReactiveProperty();
            this.PrepTime = this.groinBarTrainingContext.ToReactivePropertyAsSynchronized(t => t.PrepTimeInSeconds);

            ((DelegateCommand<double?>)this.AddPrepTimeCommand).
                ObservesProperty(() => this.PrepTime.Value).
                ObservesProperty(() => this.IsTrainingMode.Value);

            ((DelegateCommand)this.SetToAutoPrepTimeCommand).
                ObservesProperty(() => this.PrepTime.Value).
                ObservesProperty(() => this.IsTrainingMode.Value);
        }
        
        /// <summary>
        /// These bounds give an inclusive range of 1 to 60 seconds, which CanAddPrepTime enforces.
        /// </summary>
        public static double MinPrepTime { get; } = 1;

        public static double MaxPrepTime { get; } = 60;

        public ReadOnlyReactiveProperty<bool> IsTrainingMode { get; }

        public ReactiveProperty<int> PrepTime { get;  }

        public ICommand AddPrepTimeCommand { get; }

        public ICommand SetToAutoPrepTimeCommand { get; }

        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Null, NaN and infinite steps are refused. Otherwise the step is truncated before adding:
        /// with PrepTime at 58, a step of 2.9 gives 58 + 2 = 60 and is allowed, while a step of 3
        /// gives 61 and is refused.
        /// </summary>
        private bool CanAddPrepTime(double? value) {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return false;

            var val = this.PrepTime.Value + (int)value.Value;

            return val >= MinPrepTime && val <= MaxPrepTime;
        }

        /// <summary>
        /// Applies the same truncation as CanAddPrepTime, so the stored value is the one that was
        /// checked.
        /// </summary>
        private void AddPrepTime(double? value) {
            if (value.HasValue)
                this.PrepTime.Value += (int)value.Value;
        }

        private void Loaded() {
            ((DelegateCommand<double?>)this.AddPrepTimeCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)this.SetToAutoPrepTimeCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disabled only when PrepTime already equals 10, the value SetToAutoPrepTime writes.
        /// </summary>
        private bool CanSetToAutoPrepTime() => this.PrepTime.Value != 10;

        private void SetToAutoPrepTime()
            => this.PrepTime.Value = 10;
    }
}
