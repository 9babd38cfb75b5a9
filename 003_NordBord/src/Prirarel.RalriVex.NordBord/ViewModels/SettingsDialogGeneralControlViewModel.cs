/*
 * Binds the general settings page to the shared NordBordTestContext. The device frequency is
 * synchronized both ways with the context's Frequency. The list of choices is the context's
 * AvailableFrequencies collection itself. Selection enablement follows the context's
 * IsSelectionEnabled one way only. Navigation always accepts this instance as target and reports a
 * page view on each arrival.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsDialogGeneralControlViewModel : BindableBase, INavigationAware
    {
        private readonly NordBordTestContext nordBordTestContext;

        /// <summary>
        /// Evaluated once, when the instance is built.
        /// </summary>
        public bool IsMaster { get; } = Branch.Current.IsMaster;

        /// <summary>
        /// Leaves the context and all three bound properties null; only the constructor below fills
        /// them.
        /// </summary>
        public SettingsDialogGeneralControlViewModel()
        {
        }

        public SettingsDialogGeneralControlViewModel(NordBordTestContext nordBordTestContext) : this()
        {
            this.nordBordTestContext = nordBordTestContext;

            DeviceFrequency = this.nordBordTestContext.ToReactivePropertyAsSynchronized(t => t.Frequency);
            AvailableDeviceFrequencies = this.nordBordTestContext.AvailableFrequencies;

            IsSelectionEnabled = this.nordBordTestContext.ObserveProperty(t => t.IsSelectionEnabled).ToReadOnlyReactiveProperty();
        }

        public IReadOnlyCollection<int> AvailableDeviceFrequencies { get; }

        public ReactiveProperty<int> DeviceFrequency { get; }

        public ReadOnlyReactiveProperty<bool> IsSelectionEnabled { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("SettingsDialogGeneralControl");
        }
    }
}
