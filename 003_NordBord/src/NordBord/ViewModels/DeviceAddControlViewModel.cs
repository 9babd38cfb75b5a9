/*
 * Downloads a zipped device driver into the temp directory, extracts it and runs the installer
 * found inside, with progress, cancel and back navigation exposed for binding. One WebClient is
 * created when the view model is built and reused for every attempt. Its progress event feeds
 * CurrentProgress, and its completion event either cleans up after a cancel, records a download
 * error, or extracts the archive and starts the installer. IsInstallationCompleted carries the
 * outcome. The navigation journal is held only while the view is shown.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class DeviceAddControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Read once per process from the DeviceDriverUrl app setting, with a built-in address used
        /// when the key is absent.
        /// </summary>
        private static readonly string DriverURL = ConfigurationManager.AppSettings["DeviceDriverUrl"]
                                                   ?? "https://downloads.example/Driver/Silabs-CDC_Install.zip";
        /// <summary>
        /// The archive and its extracted folder both live in the temp directory. The folder is
        /// looked up by the archive's base name in both PrepareDownloadTemp and
        /// DownloadFileCompleted.
        /// </summary>
        private readonly string localDriverPath = Path.Combine(Path.GetTempPath(), "Silabs-CDC_Install.zip");
        private readonly string localPath = Path.GetTempPath();

        private int currentProgress;
        private WebClient webClient;
        private IRegionNavigationJournal journal;
        /// <summary>
        /// null means not yet known (before a download or while one runs), true means the installer
        /// exited with code 0, and false means a download error or a failed or unreadable exit
        /// code.
        /// </summary>
        private bool? isInstallationCompleted;
        
        public DeviceAddControlViewModel()
        {
            currentProgress = 0;
            isInstallationCompleted = null;

            DownloadAndInstallCommand = new DelegateCommand(DownloadAndInstall);
            // CanCancel is re-evaluated on every CurrentProgress change and CanGoBack whenever the
            // journal is set or cleared, so both buttons follow the download and navigation state.
            CancelCommand = new DelegateCommand(Cancel, CanCancel).ObservesProperty(() => CurrentProgress);
            GoBackCommand = new DelegateCommand(GoBack, CanGoBack).ObservesProperty(() => Journal);

            SetupWebClient();
        }
        
        /// <summary>
        /// The finalizer cancels any transfer, detaches the handlers and disposes the shared
        /// client.
        /// </summary>
        ~DeviceAddControlViewModel()
        {
            DisposeWebClient();
        }
        
        public int CurrentProgress
        {
            get => currentProgress;
            set => SetProperty(ref currentProgress, value);
        }
        
        public bool? IsInstallationCompleted
        {
            get => isInstallationCompleted;
            set => SetProperty(ref isInstallationCompleted, value);
        }
        
        private IRegionNavigationJournal Journal
        {
            get => journal;
            set => SetProperty(ref journal, value);
        }

        #region Commands
        
        public ICommand DownloadAndInstallCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand GoBackCommand { get; private set; }
        
        #endregion

        #region Interface Members

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("DeviceAddControl");
            
            // The journal comes from the navigation service, and setting it raises the change that
            // enables GoBackCommand.
            Journal = navigationContext.NavigationService.Journal;
        }
        
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clearing the journal disables GoBackCommand. Resetting progress to 0 disables
            // CancelCommand and clears the bar for the next visit.
            Journal = null;
            CurrentProgress = 0;
        }

        #endregion
        
        #region Methods

        private void DownloadAndInstall()
        {
            // A WebClient runs one operation at a time, so a request made while a download is
            // running is ignored rather than started.
            if (webClient?.IsBusy == true)
            {
                return;
            }

            // Clears any earlier result so the UI shows no outcome while the new attempt runs.
            IsInstallationCompleted = null;

            PrepareDownloadTemp();
            
            Log.Debug("Downloading file from [" + DriverURL + "] to [" + localDriverPath + "]...");
            
            // Returns immediately. Progress and the outcome arrive later through ProgressChanged
            // and DownloadFileCompleted.
            webClient?.DownloadFileAsync(new Uri(DriverURL), localDriverPath);
        }

        private bool CanCancel()
        {
            // Enabled only mid-transfer: 0 before a start and 100 at the end disable it, while a
            // value such as 37 enables it.
            return CurrentProgress > 0 && CurrentProgress < 100;
        }
        
        private void Cancel()
        {
            webClient?.CancelAsync();
        }

        private bool CanGoBack()
        {
            return Journal?.CanGoBack ?? false;
        }
        
        private void GoBack()
        {
            Journal.GoBack();
        }
                
        private void SetupWebClient()
        {
            webClient = new WebClient();
            webClient.DownloadProgressChanged += ProgressChanged;
            webClient.DownloadFileCompleted += DownloadFileCompleted;
        }
        
        private void DisposeWebClient()
        {
            webClient.CancelAsync();
            
            webClient.DownloadProgressChanged -= ProgressChanged;
            webClient.DownloadFileCompleted -= DownloadFileCompleted;

            webClient.Dispose();
            webClient = null;
        } 
                
        /// <summary>
        /// Removes the previous archive and extracted folder, because extraction into a directory
        /// that already holds those files would fail. Any error is logged and swallowed so the
        /// download still starts.
        /// </summary>
        private void PrepareDownloadTemp()
        {
            try
            {
                if (File.Exists(localDriverPath))
                {
                    File.Delete(localDriverPath);
                }
                
                var directoryInfo = new DirectoryInfo(localPath);
                foreach (var fileInfo in directoryInfo.GetFiles("Silabs-CDC_Install.zip"))
                {
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                }
                
                var driverFolderInfo = new DirectoryInfo(Path.Combine(localPath, "Silabs-CDC_Install"));
                if (driverFolderInfo.Exists)
                {
                    driverFolderInfo.Delete(true);
                }
            }
            catch (Exception e)
            {
                // Logs the inner exception's message when there is one, otherwise the outer
                // message.
                Log.Error(e, "PrepareDownloadTemp : " + (e.InnerException != null ? e.InnerException.Message : e.Message));
            }
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }
        
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On cancel, the partial file is deleted and IsInstallationCompleted stays null, so a
            // cancel is not reported as a failure.
            if (e.Cancelled)
            {
                Log.Debug("User canceled. Deleting the file [" + localDriverPath + "]");
                
                if (File.Exists(localDriverPath))
                {
                    File.Delete(localDriverPath);
                }

                Log.Debug("File [" + localDriverPath + "] " + (File.Exists(localDriverPath) ? "still exists." : "is deleted successfully."));

                return;
            }

            if (e.Error != null)
            {
                Log.Error(e.Error, "DownloadFileCompleted : " + e.Error.Message);
                // A network or write error marks the attempt failed, and nothing is extracted.
                IsInstallationCompleted = false;
                return;
            }
            
            Log.Debug("Driver is downloaded successfully.");
            
            // Extracts into the temp directory, producing the folder searched next. If no
            // installer is found there, nothing runs and the result stays null.
            ZipFile.ExtractToDirectory(localDriverPath, localPath);
            
            var directoryInfo = new DirectoryInfo(Path.Combine(localPath, "Silabs-CDC_Install"));
            foreach (var driverFile in directoryInfo.GetFiles("Silabs-CDCInstaller_x64.exe"))
            {
                UpdateDeviceDriver(Path.Combine(driverFile.Directory.ToString(), driverFile.Name));
            }
        }

        /// <summary>
        /// Starts the installer and blocks until it exits, then maps the exit code to
        /// IsInstallationCompleted.
        /// </summary>
        private void UpdateDeviceDriver(string driverFile)
        {
            try
            {
                Log.Debug("Updating Device Driver...");

                var process = Process.GetProcessById(Process.Start(driverFile).Id);
                process.WaitForExit();

                try
                {
                    // Exit code 0 counts as success. If the exit code cannot be read, that
                    // InvalidOperationException is treated as failure.
                    IsInstallationCompleted = process.ExitCode == 0;
                }
                catch (InvalidOperationException)
                {
                    IsInstallationCompleted = false;
                }
            }
            catch (Exception ex)
            {
                // Start failures such as a missing file are only logged, so
                // IsInstallationCompleted keeps its previous value.
                Log.Error(ex, "UpdateDeviceDriver : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
            finally
            {
                // Any value other than true, including null, is logged as "Failed".
                Log.Debug((IsInstallationCompleted == true ? "Completed" : "Failed") + " updating Device Driver.");
            }
        }

        #endregion
    }
}
