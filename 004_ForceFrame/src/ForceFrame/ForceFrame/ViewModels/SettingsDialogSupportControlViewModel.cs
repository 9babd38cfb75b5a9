/*
 * Backs the Support settings page. Its commands save a support file and open the folder that holds
 * it, open the log folder, or show the configured support address through the browser service.
 * Changing LogSeverity rebuilds Serilog's global logger at the chosen level, so the setting
 * affects logging for the whole process, not just this page.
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
using Serilog.Events;
using Prirarel.RalriVex.Core;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class SettingsDialogSupportControlViewModel : BindableBase, INavigationAware
    {
        private readonly ISupportService supportService;
        private readonly IAuthenticationService authenticationService;
        private readonly IBrowserService browserService;

        /// <summary>
        /// Only these two values are offered for binding. LogSeverityChanged treats anything other
        /// than "debug" (case-insensitive) as normal.
        /// </summary>
        private static readonly IReadOnlyCollection<string> StaticLogSeverities =
            new List<string> { "Normal", "Debug" }.AsReadOnly();

        private string logSeverity;

        /// <summary>
        /// Evaluated once per instance so the view can bind to the branch state.
        /// </summary>
        public bool IsMaster { get; } = Branch.Current.IsMaster;
        public IReadOnlyCollection<string> LogSeverities { get; } = StaticLogSeverities;

        public SettingsDialogSupportControlViewModel()
        {
            // Assigned directly rather than through the property, so constructing the view model
            // does not rebuild the logger.
            this.logSeverity = "Normal";

            this.SaveSupportFileCommand = new DelegateCommand(SaveSupportFile);
            this.OpenLogFolderCommand = new DelegateCommand(OpenLogFolder);
            this.NavigateToSupportCommand = new DelegateCommand(NavigateToSupport);
        }

        public SettingsDialogSupportControlViewModel(
            ISupportService supportService,
            IAuthenticationService authenticationService,
            IBrowserService browserService)
            : this()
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
            get => this.logSeverity;
            // SetProperty invokes LogSeverityChanged only when the value actually differs.
            // Re-selecting the current severity does not rebuild the logger.
            set => this.SetProperty(ref this.logSeverity, value, this.LogSeverityChanged);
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
            Core.Services.DiagnosticsClient.TrackPageView("SettingsDialogSupportControl");
        }

        private async void SaveSupportFile()
        {
            // The current user account is passed to the support service along with the save
            // request.
            var path = await this.supportService.SaveSupportFileAsync(
                this.authenticationService.UserAccount);

            // A null or empty path means no file was produced, so no folder is opened.
            if (!string.IsNullOrEmpty(path))
            {
                var info = new FileInfo(path);
                // UseShellExecute hands the directory path to the shell, which opens the folder
                // containing the saved file.
                Process.Start(new ProcessStartInfo(info.DirectoryName) { UseShellExecute = true });
            }
        }

        private void OpenLogFolder()
        {
            // LoggingPath is a file path (also used as the rolling-file target), so its containing
            // directory is opened instead.
            var info = new FileInfo(FileLocations.LoggingPath);
            Process.Start(new ProcessStartInfo(info.DirectoryName) { UseShellExecute = true });
        }

        private void NavigateToSupport()
        {
            // Read from application configuration on every invocation and passed unchanged to the
            // browser service.
            var supportUri = ConfigurationManager.AppSettings["SupportUri"];
            this.browserService.ShowBrowser(supportUri);
        }

        private void LogSeverityChanged()
        {
            var app = Application.Current as App;
            // Falls back to a fixed title when the running application is not App or its title is
            // null.
            var appTitle = app?.AssemblyTitle ?? "Prirarel.RalriVex.ForceFrame";

            LoggerConfiguration log;

            // Lower-casing makes the match case-insensitive. Unrecognised values fall through to
            // the normal configuration.
            switch (this.logSeverity.ToLower())
            {
                case "debug":
                    // Identical to the normal configuration except for MinimumLevel.Debug(), which
                    // overrides any minimum level read from AppSettings. Both sinks cap each file
                    // at 1 * 1024 * 1024 * 1024 = 1,073,741,824 bytes (1 GiB, within int range)
                    // and keep up to 31 files.
                    log = new LoggerConfiguration()
                        .ReadFrom.AppSettings()
                        .Enrich.WithAssemblyName()
                        .Enrich.WithAssemblyVersion()
                        .Enrich.WithEnvironmentUserName()
                        .Enrich.WithMachineName()
                        .Enrich.WithProcessId()
                        .Enrich.WithThreadId()
                        .Enrich.WithProperty("Application", appTitle)
                        .Enrich.WithProperty("SessionId", AppInfo.SessionId)
                        .MinimumLevel.Debug()
                        .WriteTo.RollingFile(
                            FileLocations.LoggingPath,
                            LogEventLevel.Verbose,
                            outputTemplate:
                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
                            fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,
                            retainedFileCountLimit: 31);

                    break;

                case "normal":
                default:
                    // With no explicit minimum level, the level comes from AppSettings if one is
                    // configured there, or otherwise Serilog's default of Information.
                    log = new LoggerConfiguration()
                        .ReadFrom.AppSettings()
                        .Enrich.WithAssemblyName()
                        .Enrich.WithAssemblyVersion()
                        .Enrich.WithEnvironmentUserName()
                        .Enrich.WithMachineName()
                        .Enrich.WithProcessId()
                        .Enrich.WithThreadId()
                        .Enrich.WithProperty("Application", appTitle)
                        .Enrich.WithProperty("SessionId", AppInfo.SessionId)
                        .WriteTo.RollingFile(
                            FileLocations.LoggingPath,
                            LogEventLevel.Verbose,
                            outputTemplate:
                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
                            fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,
                            retainedFileCountLimit: 31);

                    break;
            }

            // Replacing the static Log.Logger redirects everything that logs through Serilog's
            // static Log class to the new configuration.
            Log.Logger = log.CreateLogger();
            // Written through the newly built logger, so it records the switch at the new
            // settings.
            Log.Information("Log Severity is set to {logSeverity}", this.logSeverity);
        }
    }
}
