/*
 * Lets the user step the rep threshold within 10 to 1000, or set it back to null. The threshold is
 * synchronized both ways with NordBordTestContext.RepThreshold. A null threshold still allows
 * stepping, because the check falls back to a base value. Both commands re-check CanExecute when
 * RepThreshold.Value changes, and again when LoadedCommand runs.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsRepThresholdControlViewModel : BindableBase
    {
        private readonly NordBordTestContext nordBordTestContext;

        public SettingsRepThresholdControlViewModel()
        {
            AddRepThresholdCommand = new DelegateCommand<double?>(AddRepThreshold, CanAddRepThreshold);
            SetToAutoRepThresholdCommand = new DelegateCommand(SetToAutoRepThreshold, CanSetToAutoRepThreshold);
            LoadedCommand = new DelegateCommand(Loaded);
        }

        public SettingsRepThresholdControlViewModel(NordBordTestContext nordBordTestContext) : this()
        {
            this.nordBordTestContext = nordBordTestContext;

            // Two-way binding of a nullable int, so null in the view model means null in the
            // context.
            RepThreshold = this.nordBordTestContext.ToReactivePropertyAsSynchronized(t => t.RepThreshold);

            ((DelegateCommand<double?>) AddRepThresholdCommand).ObservesProperty(() => RepThreshold.Value);
            ((DelegateCommand) SetToAutoRepThresholdCommand).ObservesProperty(() => RepThreshold.Value);
        }

        public static double MinRepThreshold { get; } = 10d;
        public static double MaxRepThreshold { get; } = 1000d;

        public ReactiveProperty<int?> RepThreshold { get; }

        public ICommand AddRepThresholdCommand { get; }
        public ICommand LoadedCommand { get; }
        public ICommand SetToAutoRepThresholdCommand { get; }

        private bool CanAddRepThreshold(double? value)
        {
            if (value == null || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
            {
                return false;
            }

            // The base is the bound value, then the context's value, then 150. Example: with both
            // null, a step of 10.9 gives 150 + 10 = 160, within 10..1000, so stepping is enabled;
            // a base of 995 with a step of 10 gives 1005 and disables it.
            var threshold = (RepThreshold.Value ?? nordBordTestContext.RepThreshold ?? 150) + (int) value.Value;

            return threshold >= MinRepThreshold && threshold <= MaxRepThreshold;
        }

        private void AddRepThreshold(double? value)
        {
            if (value != null)
            {
                if (RepThreshold.Value == null)
                {
                    RepThreshold.Value = nordBordTestContext.RepThreshold ?? 150 + (int) value.Value;
                }
                else
                {
                    // Example: 200 with a step of -50 becomes 150.
                    RepThreshold.Value = RepThreshold.Value.Value + (int) value.Value;
                }
            }
        }

        private void Loaded()
        {
            ((DelegateCommand<double?>) AddRepThresholdCommand).RaiseCanExecuteChanged();
            ((DelegateCommand) SetToAutoRepThresholdCommand).RaiseCanExecuteChanged();
        }

        private bool CanSetToAutoRepThreshold()
        {
            // Only a set threshold can be cleared back to null.
            return RepThreshold.Value != null;
        }

        private void SetToAutoRepThreshold()
        {
            RepThreshold.Value = null;
        }
    }
}
