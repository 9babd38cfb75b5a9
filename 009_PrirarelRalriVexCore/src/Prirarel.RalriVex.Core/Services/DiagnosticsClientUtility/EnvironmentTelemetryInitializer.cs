using System;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Prirarel.RalriVex.Core.Constants;

namespace Prirarel.RalriVex.Core.Services.DiagnosticsClientUtility
{
    /// <summary>
    /// Stamps each telemetry item with the session and the machine it comes from.
    /// </summary>
    public class EnvironmentTelemetryInitializer : ITelemetryInitializer
    {
        public void Initialize(ITelemetry telemetry)
        {
            telemetry.Context.Session.Id = AppInfo.SessionId;
            telemetry.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
            telemetry.Context.GlobalProperties["64BitProcess"] = Environment.Is64BitProcess.ToString();
        }
    }
}
