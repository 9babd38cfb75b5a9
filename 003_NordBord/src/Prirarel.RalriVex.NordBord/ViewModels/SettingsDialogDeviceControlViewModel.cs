/*
 * Records a page view each time the device settings page is navigated to and keeps no state of its
 * own.
 */
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsDialogDeviceControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Parameterless constructor for Design Time support.
        /// </summary>
        public SettingsDialogDeviceControlViewModel()
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse the existing instance for every navigation to this page.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("SettingsDialogDeviceControl");
        }
    }
}
