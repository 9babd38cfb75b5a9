/*
 * Backs the testing settings page and holds no state: navigation always accepts this instance as
 * target, and each arrival passes the page name to DiagnosticsClient.TrackPageView.
 */
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsDialogTestingControlViewModel : BindableBase, INavigationAware
    {
        public SettingsDialogTestingControlViewModel()
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("SettingsDialogTestingControl");
        }
    }
}
