/*
 * Drives the update dialog. UpgradeNow downloads the installer of the latest version named in the
 * test context's AppVersion into the temp folder, starts msiexec on it and shuts the application
 * down; SkipLater closes the dialog. Later is disabled when AppVersion says ForceUpdate.
 * CurrentProgress becomes 100 only after the download completes; any failure in the sequence is
 * logged and the application keeps running with the dialog open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// The update dialog (About, when the cloud names a later version): downloads the installer of the latest version
    /// and hands over to it; Later closes the dialog unless the update is forced.
    /// </summary>
    internal class AppUpdateControlViewModel : BindableBase
    {
        private readonly GroinBarTestContext groinBarTestContext;
        private readonly IDialogService dialogService;
        private readonly IFileDownloadService fileDownloadService;
        private int currentProgress;

        public AppUpdateControlViewModel()
        {
            this.UpgradeNowCommand = new DelegateCommand(this.UpgradeNow);
            this.SkipLaterCommand = new DelegateCommand(this.SkipLater, this.CanSkipLater);
        }

        public AppUpdateControlViewModel(GroinBarTestContext groinBarTestContext, IDialogService dialogService, IFileDownloadService fileDownloadService) : this()
        {
            this.groinBarTestContext = groinBarTestContext;
            this.dialogService = dialogService;
            this.fileDownloadService = fileDownloadService;

            var version = typeof(App).Assembly.GetName().Version;
            this.CurrentVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        }

        public string AppName => ((App)Application.Current).AssemblyDescription;

        public string CurrentVersion { get; }

        public int CurrentProgress
        {
            get => this.currentProgress;
            private set => this.SetProperty(ref this.currentProgress, value);
        }

        public ICommand UpgradeNowCommand { get; }

        public ICommand SkipLaterCommand { get; }

        /// <summary>
        /// Skipping is allowed unless ForceUpdate is exactly true; a missing context or AppVersion
        /// allows it.
        /// </summary>
        private bool CanSkipLater() => this.groinBarTestContext?.AppVersion?.ForceUpdate != true;

        private void SkipLater()
        {
            this.dialogService.CloseDialog();
        }

        private async void UpgradeNow()
        {
            // The file is named from the app description and latest version, e.g. description App
            // and version 2.4.0 give App.2.4.0.msi.
            var fileName = $"{this.AppName}.{this.groinBarTestContext.AppVersion.LatestVersion}.msi";
            var msiFile = Path.Combine(Path.GetTempPath(), fileName);
            try
            {
                // An earlier download with the same name is removed first, so an old installer is
                // not run.
                File.Delete(msiFile);
                Log.Information($"Downloading the installer [{fileName}] to [{msiFile}]...");
                await this.fileDownloadService.DownloadFile($"https://downloads.example/ralrivex/{fileName}", msiFile);
                this.CurrentProgress = 100;

                Log.Information("Shutting down current App, to complete installation");
                // msiexec installs with /passive (progress bar only, no prompts) while this
                // process exits, letting the installer replace the program's files.
                Process.Start("msiexec.exe", $"/passive /i \"{msiFile}\"");
                Application.Current.Shutdown();
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"{nameof(this.UpgradeNow)} : {exception.Message}");
            }
        }
    }
}
