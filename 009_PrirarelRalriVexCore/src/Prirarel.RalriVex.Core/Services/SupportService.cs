/*
 * Gathers diagnostic files into one zip archive for support. Log files from a "logs" folder beside
 * the running assembly are copied first, then the roaming database, logging and JSON folders, all
 * into a scratch "Copy" folder under the support path that is emptied on each run. That folder is
 * then zipped into the support path under a name built from the UTC time and the user.
 * SaveSupportFileAsync is the entry point; it runs the work off the caller's context and turns any
 * failure into a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Prirarel.RalriVex.Core.Constants;

namespace Prirarel.RalriVex.Core.Services
{
    public class SupportService : ISupportService
    {
        readonly string roamingDataPath;
        readonly string roamingDbPath;
        readonly string roamingLogsPath;
        readonly string roamingJsonPath;
        readonly string supportPath;
        readonly string supportCopyPath;
        readonly string appPath;
        readonly string logsPath;

        /// <summary>
        /// Used only to add a suffix when an old archive with the same name can't be deleted.
        /// </summary>
        readonly Random rand;

        public SupportService()
        {
            roamingDataPath = FileLocations.RalrivexPath;
            roamingDbPath = new FileInfo(FileLocations.DatabasePath).DirectoryName;
            roamingLogsPath = new FileInfo(FileLocations.LoggingPath).DirectoryName;
            roamingJsonPath = FileLocations.JSONPath;
            supportPath = FileLocations.SupportPath;
            supportCopyPath = Path.Combine(supportPath, "Copy");
            // The folder holding the executing assembly; local logs are read from its "logs"
            // subfolder, which is separate from the roaming log folder.
            appPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
            logsPath = Path.Combine(appPath, "logs");
            rand = new Random();
        }

        public async Task<string> SaveSupportFileAsync(string user)
        {
            string zipPath = null;

            try
            {
                // Awaiting a short delay with ConfigureAwait(false) makes the synchronous copy and
                // zip work below continue on a thread pool thread rather than on the caller's
                // context.
                await Task.Delay(1).ConfigureAwait(false);

                zipPath = CreateZipFile(user);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not save support file");
            }
            // Null when any step threw, so callers must check the result before using it as a
            // path.
            return zipPath;
        }

        /// <summary>
        /// Copies the top-level files of the source straight into the destination, and copies each
        /// subfolder into a same-named subfolder when copySubDirs is true. Existing files are
        /// overwritten, so when several sources share one destination, a later file with the same
        /// name replaces an earlier one.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            var dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        private string CreateZipFile(string user)
        {
            var logfiles = new List<string>();

            try
            {
                // Only top-level files are collected, not subfolders of the local logs folder. A
                // missing folder just leaves the list empty after a warning.
                var localLogfiles = Directory.GetFiles(logsPath);
                if (localLogfiles != null && localLogfiles.Any())
                {
                    logfiles.AddRange(localLogfiles);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Log.Warning(e, "{CreateZipFile}: local log files are not found", nameof(CreateZipFile));
            }
            catch (FileNotFoundException e)
            {
                Log.Warning(e, "{CreateZipFile}: local log files are not found", nameof(CreateZipFile));
            }
            catch(IOException e)
            {
                Log.Warning(e, "{CreateZipFile}: local log files are not found", nameof(CreateZipFile));
            }
            // Order matters because all three folders are copied into the same Copy root. When
            // file names clash, the JSON folder's file replaces the logging one, which in turn
            // replaces the database one.
            var directories = new List<string> { roamingDbPath, roamingLogsPath, roamingJsonPath };
            CopyFilesToSupportDirectory(logfiles, directories);
            Log.Information("{CreateZipFile}: Completed Copying files to the support directory", nameof(CreateZipFile));

            // The name has minute resolution, so a second request in the same minute for the same
            // user produces the same path, which is why an existing file is deleted next.
            var zipPath = Path.Combine(supportPath, $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm}_Support_{user}.zip");
            Log.Information("Building Support File at {ZipPath}", zipPath);

            try
            {
                if (File.Exists(zipPath))
                {
                    // ZipFile.CreateFromDirectory fails when the target file already exists, so
                    // the old archive has to be removed first.
                    File.Delete(zipPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{CreateZipFile} Failed to delete [{zipPath}].", nameof(CreateZipFile), zipPath);
                // Next(0, 1000) gives 0 to 999, and the ":000" format pads it to three digits, so
                // 7 becomes "_007".
                zipPath = Path.Combine(supportPath, $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm}_Support_{user}_{rand.Next(0, 1000):000}.zip");
                Log.Information("Renaming Support File to be {ZipPath}", zipPath);
                // but lets not throw in case we are able to create the file anyway.
            }
            try
            {
                // The archive is written to the support folder rather than into Copy, so it never
                // contains itself or earlier archives.
                ZipFile.CreateFromDirectory(supportCopyPath, zipPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{CreateZipFile}.{CreateFromDirectory} Failed:", nameof(CreateZipFile), nameof(ZipFile.CreateFromDirectory));
                throw;
            }

            Log.Information("Completed building {ZipPath}", zipPath);

            return zipPath;
        }

        private void CopyFilesToSupportDirectory(IEnumerable<string> logfiles, IEnumerable<string> directories)
        {
            var supportDir = new DirectoryInfo(supportPath);

            try
            {
                if (!supportDir.Exists)
                {
                    supportDir.Create();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex,"{CopyFilesToSupportDirectory} Failed To Create Support directory", nameof(CopyFilesToSupportDirectory));
                throw;
            }

            var supportCopyDir = new DirectoryInfo(supportCopyPath);
            try
            {
                if (supportCopyDir.Exists)
                {
                    // Cleared recursively so that files left by an earlier run don't end up in the
                    // new archive.
                    supportCopyDir.Delete(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{CopyFilesToSupportDirectory} Failed To Delete Existing Support copy directory", nameof(CopyFilesToSupportDirectory));
                throw;
            }
            try
            {
                supportCopyDir.Create();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{CopyFilesToSupportDirectory} Failed To Create Support copy directory", nameof(CopyFilesToSupportDirectory));
                throw;
            }

            try
            {
                if (logfiles != null && logfiles.Any())
                {
                    // A failure on one file stops this loop, so the remaining log files are
                    // skipped. Only a warning is logged, and the roaming copy still runs.
                    foreach (var file in logfiles)
                    {
                        var localfileName = Path.GetFileName(file);
                        File.Copy(file, Path.Combine(supportCopyPath, localfileName), true);
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex, "{CopyFilesToSupportDirectory} Failed To copy local log files", nameof(CopyFilesToSupportDirectory)); }

            try
            {
                if (directories != null && directories.Any())
                {
                    foreach (var dir in directories.Where(Directory.Exists)) // a folder the program has not written yet (e.g. JSON) holds nothing to send
                    {
                        DirectoryCopy(dir, supportCopyPath, true);
                    }
                }
            }
            catch(Exception ex) {
                Log.Warning(ex, "{CopyFilesToSupportDirectory} Failed To copy Roaming files", nameof(CopyFilesToSupportDirectory));
                // Unlike a failure while copying log files, this one is rethrown, so no zip is
                // built and SaveSupportFileAsync returns null.
                throw;
            }
        }
    }
}
