/*
 * Lets the rep threshold of the shared training context be changed with step buttons or cleared to
 * null by SetToAutoRepThresholdCommand. RepThreshold is two-way synchronized with the context's
 * RepThreshold, and IsTrainingMode mirrors the context read-only. Both commands re-evaluate
 * whenever either value changes. Loaded triggers one more check when the view appears.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    internal class SettingsRepThresholdControlViewModel: BindableBase {
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        public SettingsRepThresholdControlViewModel() {
            this.AddRepThresholdCommand = new DelegateCommand<double?>(this.AddRepThreshold, this.CanAddRepThreshold);
            this.SetToAutoRepThresholdCommand = new DelegateCommand(this.SetToAutoRepThreshold, this.CanSetToAutoRepThreshold);
            this.LoadedCommand = new DelegateCommand(this.Loaded);
        }

        public SettingsRepThresholdControlViewModel(GroinBarTrainingContext groinBarTrainingContext) : this() {
            this.groinBarTrainingContext = groinBarTrainingContext;

            this.IsTrainingMode = this.groinBarTrainingContext.ObserveProperty(t => t.IsTrainingMode).ToReadOnlyReactiveProperty();
            this.RepThreshold = this.groinBarTrainingContext.ToReactivePropertyAsSynchronized(t => t.RepThreshold);

            ((DelegateCommand<double?>)this.AddRepThresholdCommand).
                ObservesProperty(() => this.RepThreshold.Value).
                ObservesProperty(() => this.IsTrainingMode.Value);

            ((DelegateCommand)this.SetToAutoRepThresholdCommand).
                ObservesProperty(() => this.RepThreshold.Value).
                ObservesProperty(() => this.IsTrainingMode.Value);
        }

        /// <summary>
        /// These bounds give an inclusive range of 10 to 1000, which CanAddRepThreshold checks
        /// against the stepped result.
        /// </summary>
        public static double MinRepThreshold { get; } = 10.0;

        public static double MaxRepThreshold { get; } = 1000.0;

        public ReadOnlyReactiveProperty<bool> IsTrainingMode { get; }

        public ReactiveProperty<int?> RepThreshold { get; }

        public ICommand AddRepThresholdCommand { get; }

        public ICommand SetToAutoRepThresholdCommand { get; }

        public ICommand LoadedCommand { get; }

        private bool CanAddRepThreshold(double? value) {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return false;

            // With no value set, the base is the context's RepThreshold, then 75 if that is null
            // too. For example, a null value with a step of 5 checks 75 + 5 = 80 against the
            // range. The step is truncated to int first.
            var val = (this.RepThreshold.Value ?? this.groinBarTrainingContext.RepThreshold ?? 75) + (int)value.Value;

            return val >= MinRepThreshold && val <= MaxRepThreshold;
        }

        /// <summary>
        /// A null RepThreshold is replaced rather than incremented, because adding to a null
        /// nullable would leave it null. A set value is simply increased by the truncated step.
        /// </summary>
        private void AddRepThreshold(double? value) {
            if (value.HasValue)
                if (!this.RepThreshold.Value.HasValue)
                    this.RepThreshold.Value = this.groinBarTrainingContext.RepThreshold ?? 75 + (int)value.Value;
                else
                this.RepThreshold.Value += (int)value.Value;
        }

        private void Loaded() {
            ((DelegateCommand<double?>)this.AddRepThresholdCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)this.SetToAutoRepThresholdCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enabled only while a number is set. After SetToAutoRepThreshold writes null, the
        /// observed property change turns the command off.
        /// </summary>
        private bool CanSetToAutoRepThreshold() => this.RepThreshold.Value.HasValue;

        private void SetToAutoRepThreshold()
            => this.RepThreshold.Value = null;
    }
}
