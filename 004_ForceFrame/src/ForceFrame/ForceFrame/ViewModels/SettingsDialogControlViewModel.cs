/*
 * Drives the settings dialog's category navigation. Both NavigateCommand and OnNavigatedTo pass a
 * category name to Navigate, which asks the region manager to load the matching view into the
 * dialog's content region. The region manager comes from the injecting constructor, which chains
 * to the parameterless one to create the command.
 */
using Prirarel.RalriVex.Core.Constants;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class SettingsDialogControlViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;

        /// <summary>
        /// Chosen once, when the type is first used. On the master branch "Experimental" is left
        /// out, so there are five categories instead of six.
        /// </summary>
        public static IReadOnlyCollection<string> Categories { get; } =
            Branch.Current.IsMaster
                ? new List<string> { "General", "Testing", "Training", "Device", "Support" }.AsReadOnly()
                : new List<string> { "General", "Testing", "Training", "Device", "Support", "Experimental" }.AsReadOnly();

        public SettingsDialogControlViewModel()
        {
            // CanNavigate disables the command for a null or empty category parameter.
            this.NavigateCommand = new DelegateCommand<string>(this.Navigate, this.CanNavigate);
        }

        public SettingsDialogControlViewModel(IRegionManager regionManager)
            : this()
        {
            this.regionManager = regionManager;
        }

        public ICommand NavigateCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance of this view model instead of
            // creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Core.Services.DiagnosticsClient.TrackPageView("SettingsDialogControl");
            // Each arrival at the dialog resets the content region to the General category.
            this.Navigate("General");
        }

        private bool CanNavigate(string destination)
        {
            return !string.IsNullOrEmpty(destination);
        }

        private void Navigate(string destination)
        {
            // The view name is composed from the category: "Device" becomes
            // "SettingsDialogDeviceControl". Each category therefore needs a view registered under
            // that composed name.
            this.regionManager.RequestNavigate("SettingsDialogContentRegion", $"SettingsDialog{destination}Control");
        }
    }
}
