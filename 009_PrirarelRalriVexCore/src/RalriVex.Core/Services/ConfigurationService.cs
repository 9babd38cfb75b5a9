/*
 * Keeps the selected Environment in memory and stores its name in settings under
 * "ActiveConfiguration". Each real change of CurrentEnvironment rebuilds the Serilog logger and
 * then publishes EnvironmentChangedEvent with the new and previous values. CurrentEnvironmentAsync
 * settles the starting value. Off master, the in-memory choice wins over the stored one, and when
 * memory is empty the stored name is tried. If nothing matches, the default is used. On logout,
 * the stored name is rewritten when it no longer matches memory.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Serilog;
using Environment = Prirarel.RalriVex.Core.Models.Environment;

namespace Prirarel.RalriVex.Core.Services
{
    public class ConfigurationService : BindableBase, IConfigurationService
    {
        private readonly IStorageService storageService;
        private readonly IEventAggregator eventAggregator;
        private Environment environment;
        /// <summary>
        /// Holds the value published as "new" by the previous change, so each event can report the
        /// one it replaced; it is null for the first event.
        /// </summary>
        private Environment oldEnvironment;
        /// <summary>
        /// Set by the first CurrentEnvironmentAsync call; its only effect is whether a logger
        /// rebuild writes the "reloaded" message.
        /// </summary>
        private bool isInitialised = false;

        public ConfigurationService(
            IStorageService storageService,
            IEventAggregator eventAggregator)
        {
            this.storageService = storageService;
            this.eventAggregator = eventAggregator;
            // The logout subscription is made here, so the stored setting is reconciled on every
            // logout for the life of this service.
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(LogoutEventHandler);
        }

        public Environment[] Environments => Environment.AllEnvironments;

        public Environment CurrentEnvironment
        {
            get => environment;
            // Prism's SetProperty runs CurrentEnvironmentChanged only when the new value differs
            // from the stored field, so assigning the same environment neither rebuilds logging
            // nor publishes an event.
            set => SetProperty(ref environment, value, CurrentEnvironmentChanged);
        }

        public async Task<Environment> CurrentEnvironmentAsync()
        {
            // On master the stored setting is never read, and only the default below can fill an
            // empty CurrentEnvironment.
            if(Branch.Current.IsMaster == false)
            { 
                var configuration = await storageService.RetrieveSettingAsync("ActiveConfiguration");
                if (CurrentEnvironment?.Name != null)
                {
                    // If memory holds "A" and storage holds "B", storage is rewritten to "A".
                    // Because the property is reassigned the same value, no change event fires.
                    if (!object.Equals(CurrentEnvironment?.Name, configuration))
                    {
                        Log.Warning("Storage Service has different Active Configuration, using memory's one instead of hdd one.");
                        SetEnvironment(CurrentEnvironment);
                    }
                }
                if (CurrentEnvironment == null)
                {
                    // Yields null when the stored name is missing or matches no known environment,
                    // which leaves the default fallback below to apply.
                    CurrentEnvironment = Environments.FirstOrDefault(e => e.Name == configuration);
                }
            }

            if (CurrentEnvironment == null)
            {
                CurrentEnvironment = Environment.DefaultEnvironment;
            }

            isInitialised = true;
            Log.Debug($"{nameof(CurrentEnvironmentAsync)}: Current Configuration is: {CurrentEnvironment}");
            return CurrentEnvironment;
        }

        public void SetEnvironment(string environment)
        {
            if (string.IsNullOrEmpty(environment))
            {
                return;
            }

            // A null or empty name is ignored by the return above, but an unknown name switches to
            // the default environment instead.
            var targetEnvironment = Environments.FirstOrDefault(e => e.Name == environment) ?? Environment.DefaultEnvironment;

            SetEnvironment(targetEnvironment);
        }

        public void SetEnvironment(Environment environment)
        {
            // Storage is written even when the environment is unchanged; the property assignment
            // after it raises change handling only on a real change.
            storageService.SetSettings("ActiveConfiguration", environment.Name);
            CurrentEnvironment = environment;
            Log.Information("Configuration has been set to " + environment.Name);
        }

        private void CurrentEnvironmentChanged()
        {
            // The logger is rebuilt before publishing, so the event goes out after the new logger
            // is in place.
            RefreshSerilogConfiguration();

            var newEnvironment = CurrentEnvironment;

            eventAggregator.GetEvent<EnvironmentChangedEvent>().Publish(new EnvironmentChanged(
                newEnvironment,
                oldEnvironment));

            // Updated only after publishing, so subscribers still see the replaced environment as
            // the old value.
            oldEnvironment = newEnvironment;
        }

        private void RefreshSerilogConfiguration()
        {
            try
            {
                // Reads the title attribute from the assembly that defines Application, falling
                // back to "RalriVex" when none is present.
                string appTitle = (typeof(Application).Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute)).FirstOrDefault()
                    as AssemblyTitleAttribute)?.Title ?? "RalriVex";

                Log.Logger = new LoggerConfiguration()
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
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1024 * 1024 * 1024,
                        retainedFileCountLimit: 31)
                    .CreateLogger();

                if (isInitialised)
                {
                    Log.Information("Serilog was reloaded due to Configuration Change");
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Runs as async void from the event, so callers don't wait for it. Off master, it rewrites
        /// storage when the stored name differs from memory or is missing, for example when storage
        /// holds null and memory holds "A".
        /// </summary>
        private async void LogoutEventHandler()
        {
            if (Branch.Current.IsMaster == false)
            {
                var configuration = await storageService.RetrieveSettingAsync("ActiveConfiguration");
                if (CurrentEnvironment?.Name != null)
                {
                    if (!CurrentEnvironment.Name.Equals(configuration) || configuration == null)
                    {
                        Log.Information("Logout has been called, rewrite current environment to DB cache.");
                        SetEnvironment(CurrentEnvironment);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the logout subscription when this instance is finalized.
        /// </summary>
        ~ConfigurationService()
        {
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(LogoutEventHandler);
        }
    }
}
