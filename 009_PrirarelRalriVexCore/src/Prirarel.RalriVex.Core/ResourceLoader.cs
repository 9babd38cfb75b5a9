using System;
using System.IO;

namespace Prirarel.RalriVex.Core
{
    /// <summary>
    /// Opens a file the program ships beside itself (e.g. assets/licenses/...), by its path relative to the program.
    /// </summary>
    public static class ResourceLoader
    {
        public static Stream GetResourceStream(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            var path = Path.Combine(AppContext.BaseDirectory, relativePath);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }
    }
}
