/*
 * Lets the user step the fixed impulse threshold within 25 to 600, or clear it to null to restore
 * the default. The threshold is synchronized both ways with
 * NordBordTestContext.ImpulseThresholdFixed. Both commands re-check CanExecute whenever
 * ImpulseThreshold.Value changes, and once more when the view runs LoadedCommand.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsImpulseThresholdControlViewModel : BindableBase
    {
        private readonly NordBordTestContext nordBordTestContext;

        static SettingsImpulseThresholdControlViewModel()
        {
            // Getter-only static properties can only be assigned here or in an initializer; these
            // bounds gate CanAddImpulseThreshold.
            MinImpulseThreshold = 25d;
            MaxImpulseThreshold = 600d;
        }

        public SettingsImpulseThresholdControlViewModel()
        {
            AddImpulseThresholdCommand = new DelegateCommand<double?>(AddImpulseThreshold, CanAddImpulseThreshold);
            SetToDefaultImpulseThresholdCommand = new DelegateCommand(SetToDefaultImpulseThreshold, CanSetToDefaultImpulseThreshold);
            LoadedCommand = new DelegateCommand(Loaded);
        }

        public SettingsImpulseThresholdControlViewModel(NordBordTestContext nordBordTestContext) : this()
        {
            this.nordBordTestContext = nordBordTestContext;

            // Two-way binding, so every step or reset is written straight into the shared context.
            ImpulseThreshold = this.nordBordTestContext.ToReactivePropertyAsSynchronized(t => t.ImpulseThresholdFixed);

            ((DelegateCommand<double?>) AddImpulseThresholdCommand).ObservesProperty(() => ImpulseThreshold.Value);
            ((DelegateCommand) SetToDefaultImpulseThresholdCommand).ObservesProperty(() => ImpulseThreshold.Value);
        }

        public static double MinImpulseThreshold { get; }
        public static double MaxImpulseThreshold { get; }

        public ReactiveProperty<double?> ImpulseThreshold { get; }

        public ICommand AddImpulseThresholdCommand { get; }
        public ICommand LoadedCommand { get; }
        public ICommand SetToDefaultImpulseThresholdCommand { get; }

        private bool CanAddImpulseThreshold(double? value)
        {
            if (value == null || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
            {
                return false;
            }

            // The step is truncated toward zero before it is added. A null threshold makes the sum
            // null, so both comparisons fail and stepping is disabled. Example: 100 + (int)10.7 =
            // 110 lies within 25..600 and enables the command, while 590 + 20 = 610 disables it.
            var threshold = ImpulseThreshold.Value + (int) value.Value;

            return threshold >= MinImpulseThreshold && threshold <= MaxImpulseThreshold;
        }

        private void AddImpulseThreshold(double? value)
        {
            if (value != null)
            {
                ImpulseThreshold.Value = ImpulseThreshold.Value + (int) value.Value;
            }
        }

        private void Loaded()
        {
            ((DelegateCommand<double?>) AddImpulseThresholdCommand).RaiseCanExecuteChanged();
            ((DelegateCommand) SetToDefaultImpulseThresholdCommand).RaiseCanExecuteChanged();
        }

        private bool CanSetToDefaultImpulseThreshold()
        {
            // Disabled when the threshold is already null or equals 25.
            return ImpulseThreshold.Value != null && ImpulseThreshold.Value != 25;
        }

        private void SetToDefaultImpulseThreshold()
        {
            // Null, not 25, is written to the context, and this also disables stepping until a
            // value is set again.
            ImpulseThreshold.Value = null;
        }
    }
}
