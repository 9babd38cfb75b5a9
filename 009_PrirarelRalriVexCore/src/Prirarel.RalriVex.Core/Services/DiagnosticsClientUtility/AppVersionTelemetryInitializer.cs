/*
 * Sets each telemetry item's component version and its global "Application" property from the
 * process's entry assembly.
 */
using System.Reflection;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Services.DiagnosticsClientUtility
{
    /// <summary>
    /// Stamps each telemetry item with the program's name and version.
    /// </summary>
    public class AppVersionTelemetryInitializer : ITelemetryInitializer
    {
        public void Initialize(ITelemetry telemetry)
        {
            // If there is no entry assembly, both values are set to null.
            var assembly = Assembly.GetEntryAssembly();
            telemetry.Context.Component.Version = assembly?.ProductRevision();
            telemetry.Context.GlobalProperties["Application"] = assembly?.ProductName();
        }
    }
}
