/*
 * Switches the settings dialog's content region between category pages by wrapping a category
 * string as "SettingsDialog{category}Control". The dialog returns to General each time it is
 * navigated to. Categories lists the strings a view can pass as NavigateCommand parameters.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsDialogControlViewModel : BindableBase, INavigationAware
    {
        readonly IRegionManager regionManager;

        /// <summary>
        /// Each entry becomes a view name; for example "Device" becomes
        /// "SettingsDialogDeviceControl".
        /// </summary>
        public static IReadOnlyCollection<string> Categories { get; } = new List<string> {
            // General
            "General",
            // Testing
            "Testing",
            // Device
            "Device",
            // Support
            "Support",
        }.AsReadOnly();

        public ICommand NavigateCommand { get; }

        /// <summary>
        /// Parameterless constructor for Design Time support.
        /// </summary>
        public SettingsDialogControlViewModel()
        {
            NavigateCommand = new DelegateCommand<string>(Navigate, CanNavigate);
        }

        public SettingsDialogControlViewModel(IRegionManager regionManager)
            : this()
        {
            this.regionManager = regionManager;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation to the dialog
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView(nameof(Views.SettingsDialogControl));
            // Runs on every arrival, so a category chosen during an earlier visit is not kept.
            Navigate("General");
        }

        bool CanNavigate(string destination)
        {
            // A null or empty parameter disables the command, because it would produce the name
            // "SettingsDialogControl".
            return !string.IsNullOrEmpty(destination);
        }

        void Navigate(string destination)
        {
            regionManager.RequestNavigate("SettingsDialogContentRegion", $"SettingsDialog{destination}Control");
        }
    }
}
