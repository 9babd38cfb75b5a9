using System;
using System.IO;

namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// Where the programs keep their data, logs, exported files and support files (the user's roaming data folder).
    /// </summary>
    public static class FileLocations
    {
        public static string RalrivexPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Prirarel", "RalriVex");

        public static string LoggingPath { get; } = Path.Combine(RalrivexPath, "Logs", "log-{Date}.txt");

        public static string JSONPath { get; } = Path.Combine(RalrivexPath, "JSON");

        public static string DatabasePath { get; } = Path.Combine(RalrivexPath, "Database", "secret.db");

        public static string SupportPath { get; } = Path.Combine(RalrivexPath, "Support");
    }
}
