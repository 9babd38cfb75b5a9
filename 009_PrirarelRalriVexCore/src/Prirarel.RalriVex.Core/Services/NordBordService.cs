using Akavache;
using Serilog;
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;
using log = Serilog.Log;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// NordBord specific service
    /// </summary>
    public class NordBordService : INordBordService
    {
        private readonly INordBordApiService nordBordApiService;

        /// <summary>
        /// Caching key format for NordBord athlete test baseline value
        /// </summary>
        private const string AthleteTestBaselineKeyFormat = "{0}-{1}-{2}-nb-testbaseline";

        /// <summary>
        /// Caching key format for Athlete Test Position
        /// </summary>
        private const string AthleteTestPositionKeyFormat = "{0}-{1}-{2}-testposition";

        /// <summary>
        /// Caching key format for Test types
        /// </summary>
        private const string TestTypeKeyFormat = "{0}-nb-testtypes";

        /// <summary>
        /// Caching key format for Training programs
        /// </summary>
        private const string TrainingProgramsKey = "{0}-nb-trainingprograms";

        /// <summary>
        /// Each download method cancels the previous source of its kind before creating a new one,
        /// so only the latest request of that kind keeps a live token.
        /// </summary>
        private CancellationTokenSource athleteTestPositionCts;
        private CancellationTokenSource testBaselineCts;
        private CancellationTokenSource testTypeCts;
        private CancellationTokenSource trainingProgramCts;

        /// <summary>
        /// Initializes a new instance of the <see cref="NordBordService" /> class
        /// </summary>
        /// <param name="nordBordApiService">nord BordAPI service</param>
        public NordBordService(INordBordApiService nordBordApiService)
        {
            this.nordBordApiService = nordBordApiService;
        }

        /// <summary>
        /// Adds test baseline for specific athlete
        /// </summary>
        /// <param name="teamRegion">team and region</param>
        /// <param name="athleteId">athlete id</param>
        /// <param name="testTypeId">test type id</param>
        /// <param name="baseline">test baseline value</param>
        /// <returns><see cref="Task" /> representing the asynchronous operation</returns>
        public async Task<bool> AddTestBaselineAsync(
            TeamRegion teamRegion,
            Guid athleteId,
            Guid testTypeId,
            ForceSet baseline)
        {
            // Invalid input returns false without a server call or cache write.
            if (!teamRegion.IsValid ||
                athleteId == Guid.Empty ||
                testTypeId == Guid.Empty ||
                baseline == null)
            {
                log.Warning("AddTestBaselineAsync: Empty Parameters");
                return false;
            }

            // The server call comes first and the cache is written only on success, so the cache
            // never holds a baseline the server rejected.
            var result = await nordBordApiService.AddTestBaselineAsync(
                baseline,
                teamRegion,
                athleteId,
                testTypeId);

            if (result)
            {
                // Same key format as the download and retrieve methods, so those reads find this
                // value. For example, team T, athlete A and type X give "T-A-X-nb-testbaseline".
                var key = string.Format(AthleteTestBaselineKeyFormat, teamRegion.TeamId, athleteId, testTypeId);

                // BlobCache.Secure is Akavache's encrypted store; all keys in this service live
                // there.
                await BlobCache.Secure.InsertObject(key, baseline);
            }

            return result;
        }

        /// <summary>
        /// Adds the test type.
        /// </summary>
        /// <param name="teamRegion">Team id and Test Region</param>
        /// <param name="testType">Test type</param>
        /// <returns><see cref="Task{bool}"/> representing the asynchronous operation</returns>
        public async Task<bool> AddTestTypeAsync(TeamRegion teamRegion, TestTypeItem testType)
        {
            if (!teamRegion.IsValid ||
                testType == null)
            {
                log.Warning("AddTestTypeAsync: Empty Parameters");
                return false;
            }

            var list = (await RetrieveTestTypesFromCache(teamRegion)).ToList() ?? new List<TestTypeItem>();
            // Removing any item with the same Id before adding keeps at most one entry per Id; the
            // updated item moves to the end of the list.
            var old = list?.FirstOrDefault(t => t.Id == testType.Id);
            if (old != null)
            {
                list.Remove(old);
            }

            list.Add(testType);

            var key = string.Format(TestTypeKeyFormat, teamRegion.TeamId);
            await BlobCache.Secure.InsertObject<IEnumerable<TestTypeItem>>(key, list);
            // The cache is written before this call and is not rolled back when it returns false,
            // so the local list can hold a type the server did not accept.
            return await nordBordApiService.AddNordBordTestTypeAsync(testType, teamRegion);
        }

        /// <summary>
        /// Deletes the test type.
        /// </summary>
        /// <param name="teamRegion">Team id and Test Region</param>
        /// <param name="testType">Test type</param>
        /// <returns><see cref="Task{bool}"/> representing the asynchronous operation</returns>
        public async Task<bool> DeleteTestTypeAsync(TeamRegion teamRegion, TestTypeItem testType)
        {
            var result = false;

            if (!teamRegion.IsValid ||
                testType == null)
            {
                log.Warning("DeleteTestTypeAsync: Empty Parameters");
                return result;
            }

            var list = (await RetrieveTestTypesFromCache(teamRegion)).ToList() ?? new List<TestTypeItem>();
            var item = list?.FirstOrDefault(t => t.Id == testType.Id);
            // A type that is not cached counts as failure: false is returned and the server is
            // never asked to delete it.
            if (item == null)
            {
                log.Error($"DeleteTestTypeAsync Error: Test Type [{testType.Name}] to delete does not exist.");
                return result;
            }

            list.Remove(item);

            var key = string.Format(TestTypeKeyFormat, teamRegion.TeamId);
            await BlobCache.Secure.InsertObject<IEnumerable<TestTypeItem>>(key, list);

            // As in AddTestTypeAsync, the item is already gone from the cache even if the server
            // delete returns false.
            result = await nordBordApiService.DeleteNordBordTestTypeAsync(testType, teamRegion);

            return result;
        }

        /// <summary>
        /// Deletes training program.
        /// </summary>
        /// <param name="teamRegion">Team Region</param>
        /// <param name="programId">Training program id</param>
        /// <returns><see cref="Task" /> representing the asynchronous operation</returns>
        public async Task<bool> DeleteTrainingProgramAsync(
            TeamRegion teamRegion,
            Guid programId)
        {
            // Removal touches only the cache; the method returns true whether the cache is empty
            // or the program is not found.
            var result = true;
            var items = new List<TrainingProgram>();

            var cached = await RetrieveTrainingProgramsFromCache(teamRegion);
            if (cached != null)
            {
                items.AddRange(cached);
            }
            else
            {
                // With nothing cached there is nothing to remove, so this still reports true.
                return result;
            }

            // Log and the log alias both refer to Serilog's static Log.
            Log.Debug(
                "{DeleteTrainingProgramAsync}({teamId}, {programId}) = {items}",
                nameof(DeleteTrainingProgramAsync),
                teamRegion.TeamId,
                programId,
                string.Join(Environment.NewLine, items?.Select(i => i?.Name) ?? new string[0]));

            // Only the first program with a matching Id is removed.
            if (items.Any(x => x.Id == programId))
            {
                var toremove = items.FirstOrDefault(x => x.Id == programId);
                items.Remove(toremove);

                // AsEnumerable stores the value as IEnumerable<TrainingProgram>, the same type
                // RetrieveTrainingProgramsFromCache asks for.
                await BlobCache.Secure.InsertObject(
                    string.Format(TrainingProgramsKey, teamRegion.TeamId),
                    items.AsEnumerable());
            }

            return result;
        }

        /// <summary>
        /// Downloads position of athlete test from CSB.
        /// </summary>
        /// <param name="teamRegion">team and region</param>
        /// <param name="athleteId">test taker id</param>
        /// <param name="testTypeId">test type</param>
        /// <returns><see cref="Task" /> with the device position</returns>
        public async Task<NordBordDevicePosition> DownloadAthleteTestPositionAsync(
            TeamRegion teamRegion,
            Guid athleteId,
            Guid testTypeId)
        {
            // Cancellation happens before validation, so even a call with invalid parameters
            // cancels a position download already in flight.
            if (athleteTestPositionCts != null)
            {
                athleteTestPositionCts.Cancel();
            }

            athleteTestPositionCts = new CancellationTokenSource();

            if (!teamRegion.IsValid ||
                athleteId == Guid.Empty ||
                testTypeId == Guid.Empty)
            {
                log.Warning("DownloadAthleteTestPositionAsync: Empty Parameters");
                return null;
            }

            var device = await nordBordApiService.GetTestPositionAsync(
                teamRegion,
                athleteId,
                testTypeId,
                athleteTestPositionCts.Token);

            var key = string.Format(AthleteTestPositionKeyFormat, teamRegion.TeamId, athleteId, testTypeId);
            await BlobCache.Secure.InsertObject(key, device);

            return device;
        }

        /// <summary>
        /// Gets test baseline value by athlete id (async)
        /// </summary>
        /// <param name="teamRegion">team and region</param>
        /// <param name="athleteId">athlete id</param>
        /// <param name="testTypeId">test type id</param>
        /// <returns>nearest test value</returns>
        public async Task<ForceSet> DownloadTestBaselineAsync(
            TeamRegion teamRegion,
            Guid athleteId,
            Guid testTypeId)
        {
            if (testBaselineCts != null)
            {
                testBaselineCts.Cancel();
            }
            testBaselineCts = new CancellationTokenSource();

            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                Log.Warning("DownloadTestBaselineAsync: Empty Parameters");
                return null;
            }

            var baseline = await nordBordApiService.GetTestBaselineAsync(
                teamRegion,
                athleteId,
                testTypeId,
                testBaselineCts.Token);

            // Only a non-null baseline is cached, so a missing value does not sit in the cache and
            // block a later download.
            if (baseline != null)
            {
                var key = string.Format(AthleteTestBaselineKeyFormat, teamRegion.TeamId, athleteId, testTypeId);

                await BlobCache.Secure.InsertObject(key, baseline);
            }

            return baseline;
        }

        /// <summary>
        /// Downloads test types by organization id (async)
        /// </summary>
        /// <param name="teamRegion">Team and Region</param>
        /// <returns>collection of <see cref="TestTypeItem" /></returns>
        /// <remarks>
        /// This will retrieve a new list of test types for NordBord everytime it is called.
        /// </remarks>
        public async Task<IEnumerable<TestTypeItem>> DownloadTestTypesAsync(
            TeamRegion teamRegion)
        {
            if (testTypeCts != null)
            {
                testTypeCts.Cancel();
            }

            testTypeCts = new CancellationTokenSource();

            if (!teamRegion.IsValid)
            {
                Log.Warning("DownloadTestTypesAsync: Empty Parameters");
                return null;
            }

            var items = await nordBordApiService.GetNordBordTestTypesAsync(teamRegion, testTypeCts.Token);

            var key = string.Format(TestTypeKeyFormat, teamRegion.TeamId);
            // The downloaded list replaces the cached one wholesale, so local-only entries added
            // through AddTestTypeAsync are overwritten by the next download.
            await BlobCache.Secure.InsertObject(key, items);

            return items;
        }

        /// <summary>
        /// Downloads training programs by team
        /// </summary>
        /// <param name="teamRegion">Team Region</param>
        /// <returns>collection of <see cref="TrainingProgram" /></returns>
        public async Task<IEnumerable<TrainingProgram>> DownloadTrainingProgramsAsync(
            TeamRegion teamRegion)
        {
            // Unlike the other download methods, validation comes first here, so an invalid call
            // leaves the earlier token source untouched.
            if (!teamRegion.IsValid)
            {
                Log.Warning("{DownloadTrainingProgramAsync}({teamId})",
                    nameof(DownloadTrainingProgramsAsync),
                    teamRegion.TeamId);
                return null;
            }

            if (trainingProgramCts != null)
            {
                trainingProgramCts.Cancel();
            }

            trainingProgramCts = new CancellationTokenSource();

            var items = Enumerable.Empty<TrainingProgram>();

            Log.Debug(
                "{DownloadTrainingProgramsAsync}({teamId}) = {items}",
                nameof(DownloadTrainingProgramsAsync),
                teamRegion.TeamId,
                string.Join(Environment.NewLine, items?.Select(i => i?.Name) ?? new string[0]));

            // Keeps the method asynchronous without any other awaited work.
            await Task.CompletedTask;

            return items;
        }

        /// <summary>
        /// Retrieves position of athletes test from cache
        /// </summary>
        /// <param name="teamRegion">team and region</param>
        /// <param name="athleteId">test taker id</param>
        /// <param name="testTypeId">test type</param>
        /// <returns><see cref="Task" /> returning device position</returns>
        public async Task<NordBordDevicePosition> RetrieveAthleteTestPositionFromCache(
            TeamRegion teamRegion,
            Guid athleteId,
            Guid testTypeId)
        {
            if (!teamRegion.IsValid ||
                athleteId == Guid.Empty ||
                testTypeId == Guid.Empty)
            {
                log.Warning("RetrieveAthleteTestPositionFromCache: Empty Parameters");
                return null;
            }

            var key = string.Format(AthleteTestPositionKeyFormat, teamRegion.TeamId, athleteId, testTypeId);

            // GetOrFetchObject returns the cached position or runs the download; the download also
            // inserts under the same key, so a miss writes the entry twice.
            var device = await BlobCache.Secure.GetOrFetchObject(key, async () =>
            {
                return await DownloadAthleteTestPositionAsync(
                    teamRegion,
                    athleteId,
                    testTypeId);
            });

            return device;
        }

        /// <summary>
        /// Retrieves test baseline for specific athlete
        /// </summary>
        /// <param name="teamRegion">team and region</param>
        /// <param name="athleteId">athlete id</param>
        /// <param name="testTypeId">test type</param>
        /// <returns>test baseline value</returns>
        public async Task<ForceSet> RetrieveTestBaselineFromCache(
            TeamRegion teamRegion,
            Guid athleteId,
            Guid testTypeId)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                // The triple braces in these interpolated strings yield the Serilog template
                // "{RetrieveTestBaselineFromCache}({teamId},{athleteId},{tesTtypeId}): Empty
                // Parameters", so the four arguments fill the four named holes in order.
                Log.Warning(
                    $"{{{nameof(RetrieveTestBaselineFromCache)}}}" +
                    $"({{teamId}},{{athleteId}},{{tesTtypeId}}): Empty Parameters",
                    nameof(RetrieveTestBaselineFromCache),
                    teamRegion.TeamId,
                    athleteId,
                    testTypeId);
                return null;
            }

            var key = string.Format(AthleteTestBaselineKeyFormat, teamRegion.TeamId, athleteId, testTypeId);

            var baseline = await BlobCache.Secure.GetOrFetchObject(key, async () =>
            {
                return await DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId);
            });

            // A null from the cache or from the fetch triggers one more download, so a missing
            // baseline can cost two server requests in one call.
            if (baseline == null)
            {
                baseline = await DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId);
            }

            return baseline;
        }

        /// <summary>
        /// Retrieves cached test types from the device (async).
        /// </summary>
        /// <param name="teamRegion">Team and Region</param>
        /// <returns>collection of <see cref="TestTypeItem" /></returns>
        /// <remarks>
        /// If there is no cached test types, this will attempt to download a new test type list.
        /// </remarks>
        public async Task<IEnumerable<TestTypeItem>> RetrieveTestTypesFromCache(
            TeamRegion teamRegion)
        {
            if (!teamRegion.IsValid)
            {
                Log.Warning("RetrieveTestTypesFromCache: Empty Parameters");
                return null;
            }

            var key = string.Format(TestTypeKeyFormat, teamRegion.TeamId);

            var items = await BlobCache.Secure.GetOrFetchObject(key, async () =>
            {
                return await DownloadTestTypesAsync(teamRegion);
            });

            // A null or empty list forces a fresh download, even right after the fetch above has
            // already run one.
            if (items == null || !items.Any())
            {
                var downloadall = await DownloadTestTypesAsync(teamRegion);
                return downloadall;
            }

            return items;
        }

        /// <summary>
        /// Loads training programs for specific team
        /// </summary>
        /// <param name="teamRegion">Team Region</param>
        /// <returns>collection of <see cref="TrainingProgram" /></returns>
        public async Task<IEnumerable<TrainingProgram>> RetrieveTrainingProgramsFromCache(
            TeamRegion teamRegion)
        {
            var key = string.Format(TrainingProgramsKey, teamRegion.TeamId);

            var items = await BlobCache.Secure.GetOrFetchObject<IEnumerable<TrainingProgram>>(key, async () =>
            {
                return await DownloadTrainingProgramsAsync(teamRegion);
            });

            Log.Debug(
                "{RetrieveTrainingProgramsFromCache}({teamId}) = {items}",
                nameof(RetrieveTrainingProgramsFromCache),
                teamRegion.TeamId,
                string.Join(Environment.NewLine, items?.Select(i => i?.Name) ?? new string[0]));

            // An empty or missing list falls back to DownloadTrainingProgramsAsync, whose result
            // is returned without being cached here.
            if (items == null || !items.Any())
            {
                return await DownloadTrainingProgramsAsync(teamRegion);
            }

            return items;
        }

        /// <summary>
        /// Uploads (or adds) training program to CSB
        /// </summary>
        /// <param name="teamRegion">Team Region</param>
        /// <param name="trainingProgram">training program</param>
        /// <returns><see cref="Task" /> representing the asynchronous operation</returns>
        public async Task<bool> UploadTrainingProgramAsync(
            TeamRegion teamRegion,
            TrainingProgram trainingProgram)
        {
            if (!teamRegion.IsValid || trainingProgram == null)
            {
                Log.Warning("{UploadTrainingProgramAsync}({teamId},{trainingProgram})",
                    nameof(UploadTrainingProgramAsync),
                    teamRegion.TeamId,
                    trainingProgram);
                return false;
            }

            // Never changes after this, so the method returns true whenever it gets past
            // validation and the cache read.
            var result = true;
            var items = new List<TrainingProgram>();
            // Only the cache read is guarded; a failure there returns false, while an exception
            // from the insert below propagates to the caller.
            try
            {
                var cached = await RetrieveTrainingProgramsFromCache(teamRegion);
                if (cached != null)
                {
                    items.AddRange(cached);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploadTrainingProgramAsync Error:");
                return false;
            }

            // Replacing by index keeps the program at its existing position; new programs are
            // appended.
            if (items.Any(x => x.Id == trainingProgram.Id))
            {
                var index = items.FindIndex(x => x.Id == trainingProgram.Id);
                items[index] = trainingProgram;
            }
            else
            {
                items.Add(trainingProgram);
            }

            Log.Debug("{UploadTrainingProgramsAsync}(teamId, trainingProgram)", nameof(UploadTrainingProgramAsync), teamRegion.TeamId, trainingProgram);

            Log.Debug("{UploadTrainingProgramsAsync}: storing {items} to DB", nameof(UploadTrainingProgramAsync),
                string.Join(Environment.NewLine, items?.Select(i => i?.Name) ?? new string[0]));

            // Only the local cache is written here; nordBordApiService is not called.
            await BlobCache.Secure.InsertObject(
                string.Format(TrainingProgramsKey, teamRegion.TeamId),
                items.AsEnumerable());

            return result;
        }
    }
}
