/*
 * Wraps a single Application Insights TelemetryClient behind static methods. Initialize, given a
 * non-blank key, sets up the active TelemetryConfiguration, adds the app-version and environment
 * initializers, and creates the client. Every tracking method and OnExit returns without doing
 * anything until that has happened. So calls made before Initialize, or after Initialize with a
 * blank key, are dropped. OnExit flushes buffered telemetry and then blocks for one second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Prirarel.RalriVex.Core.Services.DiagnosticsClientUtility;

namespace Prirarel.RalriVex.Core.Services
{
    public static class DiagnosticsClient
    {
        /// <summary>
        /// Guards every public method, and it becomes true only together with the client being
        /// created.
        /// </summary>
        private static bool initialized = false;
        private static TelemetryClient client;

        public static void Initialize(string apiKey)
        {
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                TelemetryConfiguration.Active.InstrumentationKey = apiKey;
                // Application Insights developer mode sends items right away instead of batching
                // them, and it is turned on only while a debugger is attached.
                TelemetryConfiguration.Active.TelemetryChannel.DeveloperMode = Debugger.IsAttached;

                TelemetryConfiguration.Active.TelemetryInitializers.Add(new AppVersionTelemetryInitializer());
                TelemetryConfiguration.Active.TelemetryInitializers.Add(new EnvironmentTelemetryInitializer());

                initialized = true;

                client = new TelemetryClient();
            }
        }

        public static void OnExit()
        {
            if (!initialized)
            {
                return;
            }

            client.Flush();
            // Blocks the calling thread for 1000 ms after Flush, giving the channel time to send
            // before the process ends.
            Thread.Sleep(1000);
        }

        public static void TrackEvent(
            string eventName,
            IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null)
        {
            if (!initialized)
            {
                return;
            }

            client.TrackEvent(eventName, properties, metrics);
        }

        public static void TrackTrace(string evt)
        {
            if (!initialized)
            {
                return;
            }

            client.TrackTrace(evt);
        }

        public static void Notify(Exception exception)
        {
            if (!initialized)
            {
                return;
            }

            client.TrackException(exception);
        }

        public static void TrackPageView(string pageName)
        {
            if (!initialized)
            {
                return;
            }

            client.TrackPageView(pageName);
        }
    }
}
