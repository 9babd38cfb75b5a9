/*
 * Shows the application's assembly name and version, reports a page view when the view is
 * navigated to, and offers a hidden trigger for the update check. The injected constructor chains
 * to the parameterless one, which sets the name, version and command. It then stores the dialog
 * service and test context that VersionUpgrade relies on.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class AboutControlViewModel : BindableBase, INavigationAware
    {
        private readonly IDialogService dialogService;
        private readonly GroinBarTestContext groinBarTestContext;
      
        /// <summary>
        /// Counts presses of the upgrade command: presses one to four return early, and the fifth
        /// resets the counter to zero and runs the check.
        /// </summary>
        private int count;

        public AboutControlViewModel()
        {
            // Name and version come from the assembly that contains App, not from the assembly
            // that is currently executing.
            var assemblyName = typeof(App).Assembly.GetName();

            AppName = assemblyName.Name;
            AppVersion = assemblyName.Version;
            VersionUpgradeCommand = new DelegateCommand(VersionUpgrade);
        }

        public AboutControlViewModel(IDialogService dialogService, GroinBarTestContext groinBarTestContext) : this()
        {
            this.dialogService = dialogService;
            this.groinBarTestContext = groinBarTestContext;
        }

        public string AppName { get; }
        public Version AppVersion { get; }

        public ICommand VersionUpgradeCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance on every navigation, so the press
            // count carries over between visits.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView(nameof(Views.AboutControl));
        }

        private async void VersionUpgrade()
        {
            if (++count < 5)
            {
                return;
            }

            // 再取得して
            count = 0;
            // The refresh is awaited so that AppVersion is read only after the check completes.
            await groinBarTestContext.AppVersionCheckAsync();

            if (groinBarTestContext.AppVersion != null)
            {
                // The dialog receives the negation of ForceUpdate as its second argument and false
                // as its third.
                dialogService.ShowDialog(nameof(Views.AppUpdateControl), !groinBarTestContext.AppVersion.ForceUpdate, false);
            }
        }
    }
}
