/*
 * Lets the context's ZoomBoundRate be edited as a percentage. ZoomBound reads the rate multiplied
 * by 100, and writes it back divided by 100 and rounded to two decimals, so 25 shown is stored as
 * 0.25. A null rate counts as 20 when stepping. Both commands re-evaluate when ZoomBound.Value
 * changes, while Loaded re-checks only the step command.
 */
using System;
using System.Windows.Input;
using LiveCharts;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using static System.Math;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    public class SettingsZoomBoundControlViewModel: BindableBase {
        private const double DefaultZoomBound = 20.0;
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        public SettingsZoomBoundControlViewModel() {
            this.AddZoomBoundCommand = new DelegateCommand<double?>(this.AddZoomBound, this.CanAddZoomBound);
            this.LoadedCommand = new DelegateCommand(this.Loaded);
            this.SetToDefaultZoomBoundCommand = new DelegateCommand(this.SetToDefaultZoomBound, this.CanSetToDefaultZoomBound);
        }

        public SettingsZoomBoundControlViewModel(GroinBarTrainingContext groinBarTrainingContext) : this() {
            this.groinBarTrainingContext = groinBarTrainingContext;

            this.IsTrainingMode = this.groinBarTrainingContext.ObserveProperty(c => c.IsTrainingMode).ToReadOnlyReactiveProperty();
            // Rounding happens after the division, so a shown value of 12.345 is stored as 0.12.
            // Null passes through unchanged in both directions.
            this.ZoomBound = this.groinBarTrainingContext.ToReactivePropertyAsSynchronized<GroinBarTrainingContext, double?, double?>(c => c.ZoomBoundRate, z => z * 100, z => z.HasValue ? Round(z.Value / 100.0, 2) : default(double?));

            ((DelegateCommand<double?>)this.AddZoomBoundCommand).
                ObservesProperty(() => this.ZoomBound.Value);

            ((DelegateCommand)this.SetToDefaultZoomBoundCommand).
                ObservesProperty(() => this.ZoomBound.Value);
        }

        public ReactiveProperty<double?> ZoomBound { get; }

        public ReadOnlyReactiveProperty<bool> IsTrainingMode { get; }

        public static double MinZoomBoundRate { get; } = 0d;

        public static double MaxZoomBoundRate { get; } = 100d;

        public ICommand AddZoomBoundCommand { get; }

        public ICommand LoadedCommand { get; }

        public ICommand SetToDefaultZoomBoundCommand { get; }

        /// <summary>
        /// A null adjustment is allowed, and AddZoomBound then does nothing. Otherwise the step is
        /// added to the current value, or to 20 when unset, and the result must be above 0 and at
        /// most 100. For example, 20 with -20 gives 0 and is refused.
        /// </summary>
        private bool CanAddZoomBound(double? adjustment) {
            if (!adjustment.HasValue)
                return true;

            var val = this.ZoomBound.Value.GetValueOrDefault(DefaultZoomBound) + adjustment;

            return val > MinZoomBoundRate && val <= MaxZoomBoundRate;
        }

        private void AddZoomBound(double? adjustment) {
            if (adjustment.HasValue) {
                // Seeds the default of 20 before adding, because adding to a null nullable would
                // leave it null.
                if (!this.ZoomBound.Value.HasValue)
                    this.ZoomBound.Value = DefaultZoomBound;

                this.ZoomBound.Value += adjustment.Value;
            }
        }

        private void Loaded() {
            ((DelegateCommand<double?>)this.AddZoomBoundCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads the context directly rather than ZoomBound; the two are null together because null
        /// maps to null in both directions.
        /// </summary>
        private bool CanSetToDefaultZoomBound() => groinBarTrainingContext.ZoomBoundRate.HasValue;

        /// <summary>
        /// The null written to the context flows back into ZoomBound through synchronization. Since
        /// ZoomBound.Value is observed, that change re-evaluates this command and disables it.
        /// </summary>
        private void SetToDefaultZoomBound()
            => groinBarTrainingContext.ZoomBoundRate = null;
    }
}
