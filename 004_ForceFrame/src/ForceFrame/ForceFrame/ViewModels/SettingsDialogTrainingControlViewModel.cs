/*
 * Training settings page view model: it holds no state, accepts every navigation request, and
 * records a page view with the diagnostics client each time it is navigated to.
 */
using System.Reactive.Linq;
using Prism.Mvvm;
using Prism.Regions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class SettingsDialogTrainingControlViewModel : BindableBase, INavigationAware
    {
        public SettingsDialogTrainingControlViewModel()
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse the existing instance on later navigations.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Core.Services.DiagnosticsClient.TrackPageView("SettingsDialogTrainingControl");
        }
    }
}
