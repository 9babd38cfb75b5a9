// Stands in for Serilog.Settings.AppSettings: ReadFrom.AppSettings(), written from this code's callers: applies the
// "serilog:" appSettings of the program's App.config (System.Configuration.ConfigurationManager):
//   serilog:minimum-level                      Verbose|Debug|Information|Warning|Error|Fatal
//   serilog:write-to:RollingFile.pathFormat    a rolling log file (Serilog.Sinks.RollingFile), with
//   serilog:write-to:RollingFile.outputTemplate (optional) its line format
using System;
using System.Configuration;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    /// <summary>
    /// Only serilog:minimum-level and the RollingFile pathFormat and outputTemplate keys are
    /// applied; any other serilog: key, which Serilog's AppSettings reader would apply, is ignored
    /// here.
    /// </summary>
    public static class AppSettingsLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration)
        {
            return settingConfiguration.Settings(new AppSettingsSettings());
        }

        private class AppSettingsSettings : ILoggerSettings
        {
            public void Configure(LoggerConfiguration loggerConfiguration)
            {
                var settings = ConfigurationManager.AppSettings;
                var minimumLevel = settings["serilog:minimum-level"];
                if (!string.IsNullOrEmpty(minimumLevel))
                {
                    loggerConfiguration.MinimumLevel.Is((LogEventLevel)Enum.Parse(typeof(LogEventLevel), minimumLevel, true));
                }

                var pathFormat = settings["serilog:write-to:RollingFile.pathFormat"];
                if (!string.IsNullOrEmpty(pathFormat))
                {
                    var outputTemplate = settings["serilog:write-to:RollingFile.outputTemplate"];
                    if (string.IsNullOrEmpty(outputTemplate))
                    {
                        loggerConfiguration.WriteTo.RollingFile(Environment.ExpandEnvironmentVariables(pathFormat));
                    }
                    else
                    {
                        loggerConfiguration.WriteTo.RollingFile(Environment.ExpandEnvironmentVariables(pathFormat), outputTemplate: outputTemplate);
                    }
                }
            }
        }
    }
}
