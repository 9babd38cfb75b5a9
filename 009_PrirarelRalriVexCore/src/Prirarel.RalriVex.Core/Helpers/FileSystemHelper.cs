using System.IO;
using Serilog;

namespace Prirarel.RalriVex.Core.Helpers
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Ensures the directory to a filepath or directory exists.
        /// </summary>
        /// <param name="filePath">The directory or path containing an embedded filename.</param>
        public static void EnsureDirectoryExists(string filePath)
        {
            var directoryPath = filePath;

            //If filePath is already a directory, GetDirectoryName will return the parent directory.
            if (Path.HasExtension(filePath))
            {
                directoryPath = Path.GetDirectoryName(filePath);
            }
            
            if (!Directory.Exists(directoryPath))
            {
                Log.Warning("{DirectoryPath} did no exist on disk. Creating now.",directoryPath);
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(directoryPath);
            }
        }
    }
}
