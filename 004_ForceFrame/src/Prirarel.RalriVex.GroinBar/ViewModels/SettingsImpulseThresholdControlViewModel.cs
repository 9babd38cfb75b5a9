/*
 * Lets the fixed impulse threshold of the shared training context be changed with step buttons and
 * a reset button. ImpulseThreshold is a two-way reactive copy of ImpulseThresholdFixed, so edits
 * made here reach the context and edits to the context show here. Both commands re-evaluate
 * whenever ImpulseThreshold.Value changes. Loaded forces one more evaluation once the view is
 * shown.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    internal class SettingsImpulseThresholdControlViewModel: BindableBase {
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        /// <summary>
        /// The bounds are fixed at 25 and 600. CanAddImpulseThreshold checks each stepped result
        /// against them, inclusive at both ends.
        /// </summary>
        static SettingsImpulseThresholdControlViewModel() {
            MinImpulseThreshold = 25;
            MaxImpulseThreshold = 600;
        }

        public SettingsImpulseThresholdControlViewModel() {
            this.AddImpulseThresholdCommand = new DelegateCommand<double?>(this.AddImpulseThreshold, this.CanAddImpulseThreshold);
            this.SetToDefaultImpulseThresholdCommand = new DelegateCommand(this.SetToDefaultImpulseThreshold, this.CanSetToDefaultImpulseThreshold);
            this.LoadedCommand = new DelegateCommand(this.Loaded);
        }

        public SettingsImpulseThresholdControlViewModel(GroinBarTrainingContext groinBarTrainingContext) : this() {
            this.groinBarTrainingContext = groinBarTrainingContext;

            this.ImpulseThreshold = this.groinBarTrainingContext.ToReactivePropertyAsSynchronized(t => t.ImpulseThresholdFixed);

            ((DelegateCommand<double?>)this.AddImpulseThresholdCommand).
                ObservesProperty(() => this.ImpulseThreshold.Value);

            ((DelegateCommand)this.SetToDefaultImpulseThresholdCommand).
                    ObservesProperty(() => this.ImpulseThreshold.Value);
        }

        public static double MinImpulseThreshold { get; }

        public static double MaxImpulseThreshold { get; }

        public ReactiveProperty<double?> ImpulseThreshold { get; }

        public ICommand AddImpulseThresholdCommand { get; }

        public ICommand SetToDefaultImpulseThresholdCommand { get; }

        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Refuses null, NaN and infinite steps. The step is truncated to int, e.g. 10 + (int)-2.7
        /// = 8. When ImpulseThreshold.Value is null the sum is null, both comparisons are false,
        /// and stepping stays disabled.
        /// </summary>
        private bool CanAddImpulseThreshold(double? value) {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return false;

            var val = this.ImpulseThreshold.Value + (int)value.Value;

            return val >= MinImpulseThreshold && val <= MaxImpulseThreshold;
        }

        private void AddImpulseThreshold(double? value) {
            // Truncates the step exactly as CanAddImpulseThreshold does, so the applied step
            // matches the checked one.
            if (value.HasValue)
                this.ImpulseThreshold.Value += (int)value.Value;
        }

        private void Loaded() {
            ((DelegateCommand<double?>)this.AddImpulseThresholdCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)this.SetToDefaultImpulseThresholdCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enabled for any set value other than 25. A null value disables it, so the button turns
        /// off right after a reset.
        /// </summary>
        private bool CanSetToDefaultImpulseThreshold() {
            if(!this.ImpulseThreshold.Value.HasValue)
                return false;

            return this.ImpulseThreshold.Value != 25;
        }

        /// <summary>
        /// Clears to null instead of writing a number; the synchronized property carries the null
        /// into the context.
        /// </summary>
        private void SetToDefaultImpulseThreshold()
            => this.ImpulseThreshold.Value = null;
    }
}
