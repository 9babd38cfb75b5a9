/*
 * Serves the ForceFrame GroinBar data through the GroinBar API and keeps a copy of each answer in
 * the secure Akavache cache. The cache keys are built from the team and, for athlete data, from
 * the athlete, test type and test position. Download methods call the API and write non-null
 * answers to the cache. The RetrieveFromCache methods read the cache and fall back to the matching
 * download when the entry is missing or null, and for lists also when it is empty. Baselines, test
 * positions and athlete positions go to the API first and reach the cache only when the API
 * succeeds. Test types and training programs are changed in the cache whatever the API answers. A
 * training program the API refuses can be handed to the uploader queue, and a test summary not
 * uploaded yet is kept under its own key so it can still be found.
 */
using Akavache;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;
using log = Serilog.Log;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// GroinBar (ForceFrame) specific service: the GroinBar API with a cache
    /// </summary>
    public class GroinBarService : IGroinBarService
    {
        /// <summary>
        /// Caching key format for GroinBar athlete test baseline value (team, athlete, test type, test position)
        /// </summary>
        private const string AthleteTestBaselineKeyFormat = "{0}-{1}-{2}-{3}-gb-testbaseline";

        /// <summary>
        /// Caching key format for Athlete Test Position (team, athlete, test type, test position)
        /// </summary>
        private const string AthleteTestPositionKeyFormat = "{0}-{1}-{2}-{3}-gb-testposition";

        /// <summary>
        /// Caching key format for Athlete Test History (team, athlete, test type, test position)
        /// </summary>
        private const string AthleteTestHistoryKeyFormat = "{0}-{1}-{2}-{3}-gb-testhistory";

        /// <summary>
        /// Caching key format for the summary of a test not uploaded yet (team, athlete, test type, test position)
        /// </summary>
        private const string OfflineTestSummaryKeyFormat = "{0}-{1}-{2}-{3}-gb-offlinesummary";

        /// <summary>
        /// Caching key format for Test types
        /// </summary>
        private const string TestTypeKeyFormat = "{0}-gb-testtypes";

        /// <summary>
        /// Caching key format for Training programs
        /// </summary>
        private const string TrainingProgramsKey = "{0}-gb-trainingprograms";

        private readonly IGroinBarApiService groinBarApiService;
        private readonly IGroinBarExerciseConfigService groinBarExerciseConfigService;
        private readonly ITrainingProgramUploaderService trainingProgramUploaderService;

        /// <summary>
        /// Each Download method cancels the token source of its previous call before it starts. A
        /// newer download of the same kind therefore cancels one still waiting on the API,
        /// including downloads reached through the retrieve methods' fallbacks.
        /// </summary>
        private CancellationTokenSource athleteTestPositionCts;
        private CancellationTokenSource testBaselineCts;
        private CancellationTokenSource testTypeCts;
        private CancellationTokenSource trainingProgramCts;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroinBarService" /> class
        /// </summary>
        /// <param name="groinBarApiService">GroinBar API service</param>
        /// <param name="groinBarExerciseConfigService">exercise configurations of the training programs</param>
        /// <param name="trainingProgramUploaderService">queue of the training programs to upload later</param>
        public GroinBarService(
            IGroinBarApiService groinBarApiService,
            IGroinBarExerciseConfigService groinBarExerciseConfigService,
            ITrainingProgramUploaderService trainingProgramUploaderService)
        {
            this.groinBarApiService = groinBarApiService;
            this.groinBarExerciseConfigService = groinBarExerciseConfigService;
            this.trainingProgramUploaderService = trainingProgramUploaderService;
        }

        /// <summary>
        /// The API is called first, and the baseline is cached under its athlete, test type and
        /// test position only when the API accepts it. A failed add leaves any earlier cached
        /// baseline in place.
        /// </summary>
        public async Task<bool> AddTestBaselineAsync(TeamRegion teamRegion, AthleteTestBaseline baseline)
        {
            if (!teamRegion.IsValid || baseline == null)
            {
                log.Warning("AddTestBaselineAsync: Empty Parameters");
                return false;
            }

            var result = await groinBarApiService.AddTestBaselineAsync(baseline, teamRegion);
            if (result)
            {
                await BlobCache.Secure.InsertObject(
                    AthleteKey(AthleteTestBaselineKeyFormat, teamRegion, baseline.AthleteId, baseline.TestTypeId, baseline.TestPositionId),
                    baseline);
            }

            return result;
        }

        public async Task<bool> AddTestPositionAsync(TeamRegion teamRegion, TestTypeItem testType, TestPositionItem testPosition)
        {
            if (!teamRegion.IsValid || testType == null || testPosition == null)
            {
                log.Warning("AddTestPositionAsync: Empty Parameters");
                return false;
            }

            var result = await groinBarApiService.AddTestPositionAsync(testPosition, teamRegion);
            if (result)
            {
                // Removing any entry with the same Id before adding keeps one entry per position
                // in the cached test type, so adding an edited position again replaces it instead
                // of duplicating it.
                await UpdateCachedTestTypeAsync(teamRegion, testType.Id, positions =>
                {
                    positions.Remove(positions.FirstOrDefault(p => p.Id == testPosition.Id));
                    positions.Add(testPosition);
                });
            }

            return result;
        }

        public async Task<bool> AddTestTypeAsync(TeamRegion teamRegion, TestTypeWithPositionItem testType)
        {
            if (!teamRegion.IsValid || testType == null)
            {
                log.Warning("AddTestTypeAsync: Empty Parameters");
                return false;
            }

            // The cached list may itself come from a download when the cache is empty, and a test
            // type with the same Id is replaced. The cache is written before the API call, so it
            // holds the new type even when the API returns false.
            var list = (await RetrieveTestTypesFromCache(teamRegion))?.ToList() ?? new List<TestTypeWithPositionItem>();
            list.RemoveAll(t => t.Id == testType.Id);
            list.Add(testType);

            await SaveTestTypesToCache(teamRegion, list);
            return await groinBarApiService.AddGroinBarTestTypeAsync(testType, teamRegion);
        }

        public async Task<bool> DeleteTestPositionAsync(TeamRegion teamRegion, TestTypeItem testType, TestPositionItem testPosition)
        {
            if (!teamRegion.IsValid || testType == null || testPosition == null)
            {
                log.Warning("DeleteTestPositionAsync: Empty Parameters");
                return false;
            }

            // The API delete runs first, and the position is taken out of the cached test type
            // only when the API reports success.
            var result = await groinBarApiService.DeleteTestPositionAsync(testPosition.Id, testType.Id, teamRegion);
            if (result)
            {
                await UpdateCachedTestTypeAsync(teamRegion, testType.Id, positions =>
                    positions.Remove(positions.FirstOrDefault(p => p.Id == testPosition.Id)));
            }

            return result;
        }

        public async Task<bool> DeleteTestTypeAsync(TeamRegion teamRegion, TestTypeWithPositionItem testType)
        {
            if (!teamRegion.IsValid || testType == null)
            {
                log.Warning("DeleteTestTypeAsync: Empty Parameters");
                return false;
            }

            var list = (await RetrieveTestTypesFromCache(teamRegion))?.ToList() ?? new List<TestTypeWithPositionItem>();
            // A test type missing from the cached list is logged and false is returned without
            // calling the API. Otherwise the shortened list is saved before the API delete runs,
            // whatever the API answers.
            if (list.RemoveAll(t => t.Id == testType.Id) == 0)
            {
                log.Error($"DeleteTestTypeAsync Error: Test Type [{testType.Name}] to delete does not exist.");
                return false;
            }

            await SaveTestTypesToCache(teamRegion, list);
            return await groinBarApiService.DeleteGroinBarTestTypeAsync(testType, teamRegion);
        }

        public async Task<bool> DeleteTrainingProgramAsync(TeamRegion teamRegion, Guid programId)
        {
            if (!teamRegion.IsValid || programId == Guid.Empty)
            {
                log.Warning("DeleteTrainingProgramAsync: Empty Parameters");
                return false;
            }

            // The cached list is rewritten only when it contained the program; reading it may
            // trigger a download.
            var items = (await RetrieveTrainingProgramsFromCache(teamRegion))?.ToList() ?? new List<TrainingProgram>();
            if (items.RemoveAll(x => x.Id == programId) > 0)
            {
                await BlobCache.Secure.InsertObject<IList<TrainingProgram>>(string.Format(TrainingProgramsKey, teamRegion.TeamId), items);
            }

            // The program is also taken out of the uploader queue so that a pending queued upload
            // of it is dropped. The returned value is only the API's answer.
            await trainingProgramUploaderService.UnqueueTrainingProgram(teamRegion.TeamId, programId);
            return await groinBarApiService.DeleteTrainingProgramAsync(teamRegion, programId);
        }

        public async Task<GroinBarDevicePosition> DownloadAthleteTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId)
        {
            // Cancelling happens before the parameters are checked, so even a call with empty
            // parameters cancels the previous position download.
            athleteTestPositionCts?.Cancel();
            athleteTestPositionCts = new CancellationTokenSource();

            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty)
            {
                log.Warning("DownloadAthleteTestPositionAsync: Empty Parameters");
                return null;
            }

            var position = await groinBarApiService.GetAthleteTestPositionAsync(
                teamRegion, athleteId, testTypeId, testPositionId, athleteTestPositionCts.Token);

            // Only a non-null position is cached; a null answer leaves any older cached position
            // unchanged.
            if (position != null)
            {
                await BlobCache.Secure.InsertObject(
                    AthleteKey(AthleteTestPositionKeyFormat, teamRegion, athleteId, testTypeId, testPositionId), position);
            }

            return position;
        }

        public async Task<AthleteTestBaseline> DownloadTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId)
        {
            testBaselineCts?.Cancel();
            testBaselineCts = new CancellationTokenSource();

            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty)
            {
                Log.Warning("DownloadTestBaselineAsync: Empty Parameters");
                return null;
            }

            var baseline = await groinBarApiService.GetTestBaselineAsync(
                teamRegion, athleteId, testTypeId, testPositionId, testBaselineCts.Token);

            // This writes the same key as AddTestBaselineAsync, so the latest downloaded or added
            // baseline is the one the cache returns.
            if (baseline != null)
            {
                await BlobCache.Secure.InsertObject(
                    AthleteKey(AthleteTestBaselineKeyFormat, teamRegion, athleteId, testTypeId, testPositionId), baseline);
            }

            return baseline;
        }

        public async Task<IList<TestTypeWithPositionItem>> DownloadTestTypesAsync(TeamRegion teamRegion)
        {
            testTypeCts?.Cancel();
            testTypeCts = new CancellationTokenSource();

            if (!teamRegion.IsValid)
            {
                Log.Warning("DownloadTestTypesAsync: Empty Parameters");
                return null;
            }

            var items = await groinBarApiService.GetGroinBarTestTypesAsync(teamRegion, testTypeCts.Token);
            if (items != null)
            {
                // SaveTestTypesToCache replaces the team's whole cached list with this answer.
                await SaveTestTypesToCache(teamRegion, items);
            }

            return items;
        }

        public async Task<IList<TrainingProgram>> DownloadTrainingProgramsAsync(TeamRegion teamRegion)
        {
            trainingProgramCts?.Cancel();
            trainingProgramCts = new CancellationTokenSource();

            if (!teamRegion.IsValid)
            {
                Log.Warning("DownloadTrainingProgramsAsync: Empty Parameters");
                return null;
            }

            // The finder from the exercise configuration service is handed to the API call that
            // builds the programs.
            var exerciseConfigFinder = await groinBarExerciseConfigService.GetExerciseConfigFinder(teamRegion, false);
            var items = await groinBarApiService.GetTrainingProgramsAsync(teamRegion, trainingProgramCts.Token, exerciseConfigFinder);
            if (items != null)
            {
                await BlobCache.Secure.InsertObject(string.Format(TrainingProgramsKey, teamRegion.TeamId), items);
            }

            // Logs the program names one per line; a null list logs an empty string instead of
            // failing.
            Log.Debug(
                "{DownloadTrainingProgramsAsync}({teamId}) = {items}",
                nameof(DownloadTrainingProgramsAsync),
                teamRegion.TeamId,
                string.Join(System.Environment.NewLine, items?.Select(i => i?.Name) ?? new string[0]));

            return items;
        }

        public async Task<GroinBarDevicePosition> RetrieveAthleteTestPositionFromCache(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty)
            {
                log.Warning("RetrieveAthleteTestPositionFromCache: Empty Parameters");
                return null;
            }

            // GetOrFetchObject returns the cached position or runs the download, and the download
            // itself writes the cache when its answer is non-null.
            return await BlobCache.Secure.GetOrFetchObject(
                AthleteKey(AthleteTestPositionKeyFormat, teamRegion, athleteId, testTypeId, testPositionId),
                () => DownloadAthleteTestPositionAsync(teamRegion, athleteId, testTypeId, testPositionId));
        }

        public async Task<AthleteTestBaseline> RetrieveTestBaselineFromCache(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty)
            {
                log.Warning("RetrieveTestBaselineFromCache: Empty Parameters");
                return null;
            }

            var baseline = await BlobCache.Secure.GetOrFetchObject(
                AthleteKey(AthleteTestBaselineKeyFormat, teamRegion, athleteId, testTypeId, testPositionId),
                () => DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId, testPositionId));

            // A null from the cache or from the fetch triggers one more download. For example, on
            // a cache miss where the API returns null, the API is asked twice and null is
            // returned.
            return baseline ?? await DownloadTestBaselineAsync(teamRegion, athleteId, testTypeId, testPositionId);
        }

        public async Task<IList<TestTypeWithPositionItem>> RetrieveTestTypesFromCache(TeamRegion teamRegion)
        {
            if (!teamRegion.IsValid)
            {
                Log.Warning("RetrieveTestTypesFromCache: Empty Parameters");
                return null;
            }

            var items = await BlobCache.Secure.GetOrFetchObject(
                string.Format(TestTypeKeyFormat, teamRegion.TeamId),
                () => DownloadTestTypesAsync(teamRegion));

            // An empty cached list counts as missing: a team whose cached test types are [] gets a
            // fresh download, which overwrites the cached entry when the answer is non-null.
            return items == null || !items.Any() ? await DownloadTestTypesAsync(teamRegion) : items;
        }

        public async Task<IList<TrainingProgram>> RetrieveTrainingProgramsFromCache(TeamRegion teamRegion)
        {
            // Unlike the other retrieve methods, the team region is not checked here. An invalid
            // one reaches DownloadTrainingProgramsAsync only on a missing or empty entry, where it
            // is logged and null is returned.
            var items = await BlobCache.Secure.GetOrFetchObject(
                string.Format(TrainingProgramsKey, teamRegion.TeamId),
                () => DownloadTrainingProgramsAsync(teamRegion));

            return items == null || !items.Any() ? await DownloadTrainingProgramsAsync(teamRegion) : items;
        }

        public async Task<bool> SaveTestTypesToCache(TeamRegion teamRegion, IEnumerable<TestTypeWithPositionItem> testTypes)
        {
            // The list is copied with ToList and stored as IList, the type the retrieve methods
            // read. A null argument stores null, which the retrieve methods then treat as missing.
            // The result is always true.
            await BlobCache.Secure.InsertObject<IList<TestTypeWithPositionItem>>(
                string.Format(TestTypeKeyFormat, teamRegion.TeamId), testTypes?.ToList());
            return true;
        }

        public async Task<bool> UploadAthleteTestPosition(TeamRegion teamRegion, Guid athleteId, GroinBarDevicePosition position)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || position == null)
            {
                log.Warning("UploadAthleteTestPosition: Empty Parameters");
                return false;
            }

            // The position's own test type and test position ids are sent to the API and also key
            // the cache entry, so the method takes no separate ids for them.
            var result = await groinBarApiService.AddAthleteTestPositionAsync(
                teamRegion, athleteId, position.TestTypeId, position.TestPositionId,
                position.BarPosition, position.PaddlePosition, position.FootPosition, position.RotationPosition);

            if (result)
            {
                await BlobCache.Secure.InsertObject(
                    AthleteKey(AthleteTestPositionKeyFormat, teamRegion, athleteId, position.TestTypeId, position.TestPositionId), position);
            }

            return result;
        }

        /// <summary>
        /// Uploads (or adds) a training program; kept in the cache, and queued for a later upload when the API fails
        /// </summary>
        public async Task<bool> UploadTrainingProgramAsync(TeamRegion teamRegion, TrainingProgram trainingProgram, bool queueOffline = true)
        {
            if (!teamRegion.IsValid || trainingProgram == null)
            {
                Log.Warning("UploadTrainingProgramAsync: Empty Parameters");
                return false;
            }

            // When the API refuses and queueOffline is true, the result becomes whether the
            // uploader queued the program. True can therefore mean queued for later rather than
            // uploaded.
            var result = await groinBarApiService.AddTrainingProgramAsync(teamRegion, trainingProgram);
            if (!result && queueOffline)
            {
                result = await trainingProgramUploaderService.QueueTrainingProgram(teamRegion.TeamId, trainingProgram);
            }

            var items = new List<TrainingProgram>();
            try
            {
                // Reading the cached list may trigger a download. If that throws, the error is
                // logged and the cache is left untouched, but the upload or queue result is still
                // returned.
                items.AddRange(await RetrieveTrainingProgramsFromCache(teamRegion) ?? Enumerable.Empty<TrainingProgram>());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploadTrainingProgramAsync Error:");
                return result;
            }

            // The program replaces any cached one with the same Id. It is cached even when the API
            // refused it and it was not queued.
            items.RemoveAll(x => x.Id == trainingProgram.Id);
            items.Add(trainingProgram);
            await BlobCache.Secure.InsertObject<IList<TrainingProgram>>(string.Format(TrainingProgramsKey, teamRegion.TeamId), items);

            return result;
        }

        /// <summary>
        /// Gets the test history from the API; the cached one when the API gives none
        /// </summary>
        public async Task<IList<GroinBarAthleteTestHistory>> GetTestHistoryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken)
        {
            // No parameter is checked here; the key is built from whatever ids are passed.
            var key = AthleteKey(AthleteTestHistoryKeyFormat, teamRegion, athleteId, testTypeId, testPositionId);
            var histories = await groinBarApiService.GetTestHistoryAsync(teamRegion, athleteId, testTypeId, testPositionId, cancellationToken);
            if (histories != null)
            {
                await BlobCache.Secure.InsertObject(key, histories);
                return histories;
            }

            // With no API answer, the last cached history is returned, or null when none is
            // cached.
            return await BlobCache.Secure.GetOrCreateObject<IList<GroinBarAthleteTestHistory>>(key, () => null);
        }

        /// <summary>
        /// Gets a test summary from the API; the summary of the test not uploaded yet when the API gives none
        /// </summary>
        public async Task<GroinBarAthleteTestSummary> GetTestSummaryAsync(
            TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, Guid testId, CancellationToken cancellationToken)
        {
            // The API is asked by test id alone; the test type and test position serve only to
            // build the offline key.
            var summary = await groinBarApiService.GetTestSummaryAsync(teamRegion, athleteId, testId, cancellationToken);
            if (summary != null)
            {
                return summary;
            }

            var offline = await BlobCache.Secure.GetOrCreateObject<GroinBarAthleteTestSummary>(
                AthleteKey(OfflineTestSummaryKeyFormat, teamRegion, athleteId, testTypeId, testPositionId), () => null);
            // Only one offline summary is kept per athlete, test type and test position, so it is
            // returned only for the test it belongs to. With an offline summary of test A, asking
            // for test B gives null.
            return offline?.TestId == testId ? offline : null;
        }

        public async Task SetOfflineTestSummaryAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, GroinBarAthleteTestSummary summary)
        {
            // Overwrites any earlier offline summary for the same athlete, test type and test
            // position.
            await BlobCache.Secure.InsertObject(
                AthleteKey(OfflineTestSummaryKeyFormat, teamRegion, athleteId, testTypeId, testPositionId), summary);
        }

        private static string AthleteKey(string format, TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId)
        {
            // Fills the four placeholders of a key format in order. For example,
            // AthleteTestHistoryKeyFormat gives
            // teamId-athleteId-testTypeId-testPositionId-gb-testhistory, with each Guid in its
            // default hyphenated form.
            return string.Format(format, teamRegion.TeamId, athleteId, testTypeId, testPositionId);
        }

        private async Task UpdateCachedTestTypeAsync(TeamRegion teamRegion, Guid testTypeId, Action<IList<TestPositionItem>> update)
        {
            // The list may come from a download when the cache is empty. The update changes the
            // matching test type's TestPositions in place, and the whole list is then saved; when
            // the test type is not in the list, nothing is written.
            var list = (await RetrieveTestTypesFromCache(teamRegion))?.ToList();
            var cached = list?.FirstOrDefault(t => t.Id == testTypeId);
            if (cached != null)
            {
                update(cached.TestPositions);
                await SaveTestTypesToCache(teamRegion, list);
            }
        }
    }
}
