/*
 * Backs the support settings page with three commands and a log-severity choice. The commands save
 * a support file for the signed-in account and open its folder, open the folder holding the log
 * file, and hand the configured support address to the browser service. Setting LogSeverity
 * rebuilds the global Serilog logger, and only "debug" lowers the minimum level to Debug; the
 * change is then logged. The injecting constructor chains to the parameterless one, so the
 * commands and the "Normal" default always exist.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class SettingsDialogSupportControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Shared by every instance and offered through LogSeverities; only "Debug", compared
        /// case-insensitively, changes logging behavior in LogSeverityChanged.
        /// </summary>
        private static readonly IReadOnlyCollection<string> StaticLogSeverities = new List<string> {"Normal", "Debug"}.AsReadOnly();

        private readonly ISupportService supportService;
        private readonly IAuthenticationService authenticationService;
        private readonly IBrowserService browserService;
        private string logSeverity;

        public bool IsMaster { get; } = Branch.Current.IsMaster;
        public IReadOnlyCollection<string> LogSeverities { get; } = StaticLogSeverities;

        public SettingsDialogSupportControlViewModel()
        {
            // Assigned to the field rather than the property, so construction does not call
            // LogSeverityChanged or rebuild the logger.
            logSeverity = "Normal";

            SaveSupportFileCommand = new DelegateCommand(SaveSupportFile);
            OpenLogFolderCommand = new DelegateCommand(OpenLogFolder);
            NavigateToSupportCommand = new DelegateCommand(NavigateToSupport);
        }

        public SettingsDialogSupportControlViewModel(ISupportService supportService, IAuthenticationService authenticationService, IBrowserService browserService) : this()
        {
            this.authenticationService = authenticationService;
            this.supportService = supportService;
            this.browserService = browserService;
        }

        ~SettingsDialogSupportControlViewModel()
        {
        }

        public string LogSeverity
        {
            get => logSeverity;
            // SetProperty calls LogSeverityChanged only when the new value differs from the
            // current one, so picking the same severity again leaves the logger as it is.
            set => SetProperty(ref logSeverity, value, LogSeverityChanged);
        }

        public ICommand SaveSupportFileCommand { get; }

        public ICommand OpenLogFolderCommand { get; }

        public ICommand NavigateToSupportCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("SettingsDialogSupportControl");
        }

        private async void SaveSupportFile()
        {
            // The support service receives the current user account; a null or empty result skips
            // opening anything.
            var filename = await supportService.SaveSupportFileAsync(authenticationService.UserAccount);
            if (!string.IsNullOrEmpty(filename))
            {
                var path = new FileInfo(filename);
                // Opens the folder that contains the saved file, not the file itself;
                // UseShellExecute lets the shell open a directory path.
                Process.Start(new ProcessStartInfo(path.DirectoryName) { UseShellExecute = true });
            }
        }

        private void OpenLogFolder()
        {
            // LoggingPath is treated as a file path, so the folder that contains it is opened.
            var logFile = new FileInfo(FileLocations.LoggingPath);
            Process.Start(new ProcessStartInfo(logFile.DirectoryName) { UseShellExecute = true });
        }

        private void NavigateToSupport()
        {
            // Read from the appSettings key and handed to the browser service unchanged.
            var supportUri = ConfigurationManager.AppSettings["SupportUri"];
            browserService.ShowBrowser(supportUri);
        }

        private void LogSeverityChanged()
        {
            // Falls back to a fixed title when the running application is not an App instance or
            // its title is null.
            var assemblyTitle = (Application.Current as App)?.AssemblyTitle ?? "Prirarel.RalriVex.NordBord";
            switch (logSeverity.ToLower())
            {
                case "debug":
                    // Replacing Log.Logger affects every static Log call in the process.
                    // MinimumLevel.Debug comes after reading app settings, so Debug events get
                    // through.
                    Log.Logger = new LoggerConfiguration()
                                 .ReadFrom.AppSettings()
                                 .Enrich.WithAssemblyName()
                                 .Enrich.WithAssemblyVersion()
                                 .Enrich.WithEnvironmentUserName()
                                 .Enrich.WithMachineName()
                                 .Enrich.WithProcessId()
                                 .Enrich.WithThreadId()
                                 .Enrich.WithProperty("Application", assemblyTitle)
                                 .Enrich.WithProperty("SessionId", AppInfo.SessionId)
                                 .MinimumLevel.Debug()
                                 .WriteTo.RollingFile(FileLocations.LoggingPath, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
                                 .CreateLogger();
                    break;
                default:
                    // Same pipeline without a minimum-level call, so the level comes from app
                    // settings or Serilog's default of Information. Example: "Normal", or any
                    // value other than "debug", lands here.
                    Log.Logger = new LoggerConfiguration()
                                 .ReadFrom.AppSettings()
                                 .Enrich.WithAssemblyName()
                                 .Enrich.WithAssemblyVersion()
                                 .Enrich.WithEnvironmentUserName()
                                 .Enrich.WithMachineName()
                                 .Enrich.WithProcessId()
                                 .Enrich.WithThreadId()
                                 .Enrich.WithProperty("Application", assemblyTitle)
                                 .Enrich.WithProperty("SessionId", AppInfo.SessionId)
                                 .WriteTo.RollingFile(FileLocations.LoggingPath, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
                                 .CreateLogger();
                    break;
            }

            // Written through the logger just built, so this message already uses the chosen
            // configuration.
            Log.Information("Log Severity is set to {logSeverity}", logSeverity);
        }
    }
}
