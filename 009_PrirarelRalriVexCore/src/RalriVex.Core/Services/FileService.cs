/*
 * Saves JSON, given as a string or as an object serialized with Json.NET, into files under
 * FileLocations.JSONPath, and reads files back as text or typed objects. Write names carry a UTC
 * timestamp to the second: the synchronous writer puts it before the name, the async writer after
 * it. The async writer returns the full path or null, and that path is what the read methods
 * expect. The read methods return null or default on a missing file or an IOException.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.Services
{
    public class FileService : IFileService
    {
        public void WriteJsonToDisk(string fileName, string jsonContents)
        {
            FileSystemHelper.EnsureDirectoryExists(FileLocations.JSONPath);
            // "orders" becomes "<timestamp>-orders.json". WriteAllText overwrites, so a second
            // write with the same name within the same second replaces the first.
            var diskFileName = $"{DateTime.UtcNow:yyyy-MM-ddThh-mm-ss}-{fileName}.json";
            File.WriteAllText(Path.Combine(FileLocations.JSONPath, diskFileName), jsonContents, Encoding.UTF8);
        }
        
        public async Task<string> WriteJsonToDiskAsync<T>(string fileName, T dto)
        {
            return await WriteJsonToDiskAsync(fileName, JsonConvert.SerializeObject(dto));
        }

        public async Task<string> WriteJsonToDiskAsync(string fileName, string jsonContents)
        {
            FileSystemHelper.EnsureDirectoryExists(FileLocations.JSONPath);

            // Here the name comes first, so "orders" becomes "orders-<timestamp>.json".
            var diskFileName = $"{fileName}-{DateTime.UtcNow:yyyy-MM-ddThh-mm-ss}.json";
            string fullyQualifiedFileName = Path.Combine(FileLocations.JSONPath, diskFileName);
            byte[] contentBytes = Encoding.UTF8.GetBytes(jsonContents);

            try
            {
                var fi = new FileInfo(fullyQualifiedFileName);
                fi.Directory.Create();

                // FileMode.Create truncates any existing file, and FileShare.None keeps other
                // openers out during the write.
                using (var file = new FileStream(fullyQualifiedFileName, FileMode.Create, FileAccess.Write, FileShare.None, contentBytes.Length, useAsync: true))
                {
                    await file.WriteAsync(contentBytes, 0, contentBytes.Length);
                }
                return fullyQualifiedFileName;
            }
            catch (IOException e)
            {
                Log.Error($"{nameof(WriteJsonToDiskAsync)}({fileName}) error:{e}");
            }
            // Reached only after an IOException has been logged. Other exception types propagate
            // to the caller.
            return null;
        }

        public async Task<T> ReadDiskToJsonAsync<T>(string fileName)
        {
            var json = await ReadDiskToJsonAsync(fileName);
            // A null or empty read gives default(T), which is null for reference types, without
            // calling the deserializer.
            return !string.IsNullOrEmpty(json) ? JsonConvert.DeserializeObject<T>(json) : default(T);
        }

        public async Task<string> ReadDiskToJsonAsync(string fileName)
        {
            // Expects a full path, such as the one returned by WriteJsonToDiskAsync, not the bare
            // name the writers take.
            if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            try
            {
                using (var file = File.OpenText(fileName))
                {
                    return await file.ReadToEndAsync();
                }
            }
            catch (IOException e)
            {
                Log.Error($"{nameof(ReadDiskToJsonAsync)} error: {e}");
            }
            return null;
        }

        public DirectoryInfo GetJsonDirectoryInfo()
        {
            if (!Directory.Exists(FileLocations.JSONPath)) // dir exists?
            {
                Directory.CreateDirectory(FileLocations.JSONPath); // no - create one
            }
            // Checks again after the create attempt, so a directory that still doesn't exist
            // yields null rather than a DirectoryInfo.
            if (!Directory.Exists(FileLocations.JSONPath)) // still not there?
            {
                return null; // no, give up
            }

            return new DirectoryInfo(FileLocations.JSONPath);
        }
    }
}
