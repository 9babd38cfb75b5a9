// Stands in for Serilog.Enrichers.AssemblyName: Enrich.WithAssemblyName()/WithAssemblyVersion(), written from this
// code's callers: each event gets the program's (entry assembly's) name and version as AssemblyName/AssemblyVersion.
using System.Reflection;
using Serilog.Configuration;

namespace Serilog
{
    public static class AssemblyNameLoggerConfigurationExtensions
    {
        public static LoggerConfiguration WithAssemblyName(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.WithProperty("AssemblyName", Assembly.GetEntryAssembly()?.GetName().Name);
        }

        public static LoggerConfiguration WithAssemblyVersion(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.WithProperty("AssemblyVersion", Assembly.GetEntryAssembly()?.GetName().Version?.ToString());
        }
    }
}
