/*
 * Navigation target for the experimental settings page: it exposes the injected
 * ExperimentalContext for binding, which stays null with the parameterless constructor, and tracks
 * a page view on each arrival.
 */
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class SettingsDialogExperimentalControlViewModel : BindableBase, INavigationAware
    {
        public SettingsDialogExperimentalControlViewModel()
        {
        }

        public SettingsDialogExperimentalControlViewModel(ExperimentalContext experimentalContext)
            : this()
        {
            ExperimentalContext = experimentalContext;
        }

        public ExperimentalContext ExperimentalContext { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so one instance serves every navigation to this page.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("SettingsDialogExperimentalControl");
        }
    }
}
