/*
 * Backs the About page: it shows the name and version of the assembly that defines App, records a
 * page view each time the page is navigated to, and puts a manual update check behind repeated use
 * of one command. Every fifth run of that command asks the shared test context to check for a
 * newer version and, if one is reported, opens the update dialog.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class AboutControlViewModel : BindableBase, INavigationAware
    {
        private readonly IDialogService dialogService;
        private readonly NordBordTestContext nordBordTestContext;

        public AboutControlViewModel()
        {
            var appAssemblyName = typeof(App).Assembly.GetName();
            AppName = appAssemblyName.Name;
            AppVersion = appAssemblyName.Version;
            VersionUpgradeCommand = new DelegateCommand(VersionUpgrade);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the display properties and the command
        /// exist before the services are stored.
        /// </summary>
        public AboutControlViewModel(IDialogService dialogService, NordBordTestContext nordBordTestContext)
            : this()
        {
            this.dialogService = dialogService;
            this.nordBordTestContext = nordBordTestContext;
        }

        public string AppName
        {
            get;
        }

        public Version AppVersion
        {
            get;
        }

        public ICommand VersionUpgradeCommand
        {
            get;
        }

        /// <summary>
        /// Returning true lets the region reuse this instance instead of creating a new one on each
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Core.Services.DiagnosticsClient.TrackPageView("AboutControl");
        }

        /// <summary>
        /// Counts command runs since the last check; it is an instance field, so a reused view
        /// model keeps its count between visits.
        /// </summary>
        private int count = 0;
        private async void VersionUpgrade()
        {
            count++;

            if (count < 5)
            {
                return;
            }

            // Reset before awaiting, so clicks made during the check start a fresh count. For
            // example, clicks 1–4 return at once, and click 5 resets to 0 and runs the check.
            count = 0;

            await this.nordBordTestContext.AppVersionCheckAsync();
            
            // The second argument is true only when the reported version is not a forced update.
            if(this.nordBordTestContext.AppVersion != null) {
                dialogService.ShowDialog("AppUpdateControl", !this.nordBordTestContext.AppVersion.ForceUpdate, false);
            }
        }
    }
}
