/*
 * Downloads a URI to a local file and shares one task per destination path, so repeated requests
 * for the same path reuse the running or finished download. Bad arguments come back as faulted
 * tasks rather than thrown exceptions. A faulted or cancelled task is replaced by a fresh attempt
 * on the next request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.Services
{
    public class FileDownloadService : IFileDownloadService
    {
        private readonly object locker = new object();
        private readonly Dictionary<string, Task> items = new Dictionary<string, Task>();

        public Task DownloadFile(string sourceUri, string destFilePath)
        {
            if (sourceUri == null || destFilePath == null)
                return Task.FromException(new Exception("Null source URI or destination path"));

            if (!StringUtils.IsValidUri(sourceUri))
                return Task.FromException(new Exception("Invalid source URI"));

            if (!Directory.Exists(Path.GetDirectoryName(destFilePath)))
                return Task.FromException(new Exception("Destination directory does not exist"));

            lock (locker)
            {
                // Completed tasks are returned again as well. For example, a second request for
                // the same path after success gets the finished task and does no download.
                if (items.TryGetValue(destFilePath, out var downloadTask) && downloadTask != null && !downloadTask.IsFaulted && !downloadTask.IsCanceled)
                    return downloadTask;

                downloadTask = DoDownload(sourceUri, destFilePath);
                // Any earlier faulted or cancelled entry is overwritten here.
                items[destFilePath] = downloadTask;
                return downloadTask;
            }
        }

        private async Task DoDownload(string sourceUri, string destFilePath)
        {
            // An existing file counts as already downloaded, whatever its contents.
            if (File.Exists(destFilePath))
                return;

            var uri = new Uri(sourceUri);
            var client = new System.Net.Http.HttpClient();
            var response = await client.GetAsync(uri).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            // CreateNew throws if the file appeared after the existence check, so an existing file
            // is never overwritten.
            using (var fs = new FileStream(destFilePath, FileMode.CreateNew))
            {
                try
                {
                    await response.Content.CopyToAsync(fs).ConfigureAwait(false);
                }
                catch
                {
                    // Disposing first releases the handle so the partial file can be deleted
                    // before the error is rethrown.
                    fs.Dispose();
                    File.Delete(destFilePath);
                    throw;
                }
            }
        }
    }
}
