/*
 * Drives the update dialog: skipping is allowed unless the context reports a forced version, and
 * the installer for the reported latest version is downloaded into the temp folder and run with
 * msiexec. UpgradeNow clears old copies and starts the download on one shared WebClient, whose
 * progress and completion events feed CurrentProgress and DownloadFileCompleted. A successful
 * download leads to UpgradeApp, which starts the installer and, if the process starts, shuts the
 * application down. IsInstallationCompleted is null while nothing is settled, false after a failed
 * download, and otherwise set from whether the installer process started.
 */
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Input;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    public class AppUpdateControlViewModel : BindableBase
    {
        private readonly NordBordTestContext nordBordTestContext;
        private readonly string localPath = Path.GetTempPath();
        private readonly IDialogService dialogService;
        /// <summary>
        /// Installer file name, used for both the download address and the local temp path; the
        /// injected constructor replaces the default name, which has no version.
        /// </summary>
        private readonly string fileName;

        public AppUpdateControlViewModel()
        {
            CurrentProgress = 0;
            IsInstallationCompleted = null;
            this.fileName = $"{AppName}.msi";
            UpgradeNowCommand = new DelegateCommand(UpgradeNow);
            SkipLaterCommand = new DelegateCommand(SkipLater, CanSkipLater);
            SetupWebClient();
        }

        public AppUpdateControlViewModel(NordBordTestContext nordBordTestContext, IDialogService dialogService) : this()
        {
            this.dialogService = dialogService;
            this.nordBordTestContext = nordBordTestContext;
            // For example, AppName "X" and LatestVersion "2.1.0" give "X.2.1.0.msi". This reads
            // AppVersion directly, so the context must already hold a version when the dialog is
            // created.
            this.fileName = $"{AppName}.{this.nordBordTestContext.AppVersion.LatestVersion}.msi";
            // Mirrors the context's AppVersion as it changes; the next line makes the skip command
            // re-evaluate CanSkipLater whenever that value changes.
            AppVersion = this.nordBordTestContext.ObserveProperty(c => c.AppVersion).ToReadOnlyReactiveProperty();
            ((DelegateCommand)SkipLaterCommand).ObservesProperty(() => AppVersion.Value);

            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            CurrentVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        }

        /// <summary>
        /// Releases the WebClient: it cancels a running download, detaches both handlers and
        /// disposes the client.
        /// </summary>
        ~AppUpdateControlViewModel()
        {
            DisposeWebClient();
        }

        public string AppName
        {
            get
            {
                // Read on every access from the running application, so Application.Current must
                // be an App.
                return ((App)System.Windows.Application.Current).AssemblyDescription;
            }
        }

        
        private string AppUrl
        {
            get
            {
                return $"https://downloads.example/ralrivex/{fileName}";
            }
        }

        private string LocalAppPath
        {
            get
            {
                // Same folder as localPath, which PrepareDownloadTemp also searches.
                return Path.Combine(Path.GetTempPath(), fileName);
            }
        }

        private int currentProgress;
        public int CurrentProgress
        {
            get
            {
                return currentProgress;
            }
            set
            {
                SetProperty(ref currentProgress, value);
            }
        }

        /// <summary>
        /// Created once in the parameterless constructor and reused for every download;
        /// DisposeWebClient sets it back to null.
        /// </summary>
        private WebClient webClient;

        private bool? isInstallationCompleted;
        public bool? IsInstallationCompleted
        {
            get
            {
                return isInstallationCompleted;
            }

            set
            {
                SetProperty(ref isInstallationCompleted, value);
            }
        }

        public string CurrentVersion { get; }
        public ReadOnlyReactiveProperty<AppVersion> AppVersion { get; }
        public ICommand SkipLaterCommand { get; }
        public ICommand UpgradeNowCommand { get; }

        private void SetupWebClient()
        {
            this.webClient = new WebClient();
            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
        }

        private void DisposeWebClient()
        {
            this.webClient.CancelAsync();
            this.webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(ProgressChanged);
            this.webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(DownloadFileCompleted);
            this.webClient.Dispose();
            this.webClient = null;
        }

        /// <summary>
        /// True unless a version is known and marked as forced; a missing property or value also
        /// allows skipping.
        /// </summary>
        private bool CanSkipLater()
        {
            return !(this.AppVersion?.Value?.ForceUpdate == true);
        }

        private void SkipLater()
        {
            dialogService.CloseDialog();
        }

        private void UpgradeNow()
        {
            // Ignores repeated clicks while a download runs, so the one WebClient never gets a
            // second download.
            if (webClient?.IsBusy == true)
            {
                return;
            }

            // Resets the outcome to undecided before a new attempt.
            this.IsInstallationCompleted = null;

            // Removes any earlier copy first; errors here are only logged, and the download still
            // starts.
            this.PrepareDownloadTemp();

            Log.Information($"Downloading file from [{AppUrl}] to [{LocalAppPath}]...");

            webClient?.DownloadFileAsync(new Uri(AppUrl), LocalAppPath);
        }

        private void PrepareDownloadTemp()
        {
            try
            {
                if (File.Exists(LocalAppPath))
                {
                    File.Delete(LocalAppPath);
                }

                var localPathDirectory = new DirectoryInfo(this.localPath);

                // The search pattern is fileName itself, so unless the name holds wildcard
                // characters it targets the same file as the check above.
                foreach (var file in localPathDirectory.GetFiles(this.fileName))
                {
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs the inner exception's message when there is one, otherwise the outer
                // message.
                Log.Error(exception, $"PrepareDownloadTemp : {(exception.InnerException != null ? exception.InnerException.Message : exception.Message)}");
            }
        }
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Percentage from 0 to 100, as reported by WebClient.
            CurrentProgress = e.ProgressPercentage;
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On cancel, the partial file is deleted and IsInstallationCompleted is left
            // unchanged.
            if (e.Cancelled)
            {
                Log.Debug($"User canceled. Deleting the file [{LocalAppPath}]");

                if (File.Exists(LocalAppPath))
                {
                    File.Delete(LocalAppPath);
                }

                Log.Debug($"File [{LocalAppPath}] {(File.Exists(LocalAppPath) ? "still exists." : "is deleted successfully.")}");
            }
            else if (e.Error != null)
            {
                // On failure, the outcome is marked false and any partial file is removed.
                Log.Error(e.Error, $"Downloading file from [{AppUrl}] failed.");
                this.IsInstallationCompleted = false;

                if (File.Exists(LocalAppPath))
                {
                    File.Delete(LocalAppPath);
                }
            }
            else
            {
                // On success, installation runs only if the file is present; otherwise nothing
                // more happens and the outcome stays null.
                Log.Debug("Driver is downloaded successfully.");

                if (File.Exists(LocalAppPath))
                {
                    UpgradeApp(LocalAppPath);
                }
            }
        }

        private void UpgradeApp(string msiFile)
        {
            try
            {
                Log.Debug($"Uprading {AppName}...");

                var installProcess = new System.Diagnostics.Process();
                installProcess.StartInfo.FileName = "msiexec.exe";
                // /i installs the package and /passive runs it unattended with a progress bar; the
                // path is quoted because the temp folder may contain spaces.
                installProcess.StartInfo.Arguments = $"/passive /i \"{msiFile}\"";
                installProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                // True when a new process started; nothing here waits for the installer to finish.
                this.IsInstallationCompleted = installProcess.Start();
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, $"UpgradeApp : {(exception.InnerException != null ? exception.InnerException.Message : exception.Message)}");
            }
            finally
            {
                // Runs on every path; an exception leaves the outcome null, which is logged as
                // Failed.
                string text;

                if (this.IsInstallationCompleted == true)
                {
                    text = "Completed";
                }
                else
                {
                    text = "Failed";
                }

                Log.Debug($"{text} upgrading {AppName}.");
            }

            // Only a started installer shuts the application down; otherwise the dialog stays open
            // with the outcome set.
            if (this.IsInstallationCompleted == true)
            {
                Log.Information("Shutting down current App, to complete installation");
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
