/*
 * Translates the app's athlete-test, baseline, test-type, position, training-program and session
 * models into request DTOs and sends them to a remote HTTP API, then maps the DTOs it reads back
 * into app models. Each public method first checks its arguments, logs a Serilog warning and
 * returns false or null on bad input, then resolves the region's base address through
 * GetBaseUriAsync, builds a versioned route from the team and entity ids, and makes one PostAsync,
 * GetAsync or DeleteAsync call through IApiService. The training-program and session methods
 * without a version suffix read IsTrainingProgramHistoryApi on every call: when it is true they
 * use the v2020q3 routes, otherwise they forward to their V2019Q2 or V2020Q1 counterparts. The
 * only state is the four injected collaborators. AddTrainingProgramAsync also writes the returned
 * instance id and modified date back into the caller's TrainingProgram.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Prirarel.Groinbar.Core.DTO.V2019Q2;
using Prirarel.Groinbar.Core.DTO.V2020Q1;
using Prirarel.Groinbar.Core.DTO.V2020Q2;
using Prirarel.Groinbar.Core.DTO.V2020Q3;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    // This class partially implements the GroinBar API
    public class GroinBarApiService : IGroinBarApiService
    {
        /// <summary>
        /// Performs every HTTP call; this class never touches HttpClient directly and only builds
        /// URLs and payloads for it.
        /// </summary>
        private readonly IApiService apiService;
        /// <summary>
        /// Supplies the per-region configuration from which GetBaseUriAsync takes the base address
        /// of every route.
        /// </summary>
        private readonly IApiConfigurationService apiConfigurationService;
        /// <summary>
        /// Only read in the two exercise-config methods, where its IsLoggedIn value is stored in a
        /// local.
        /// </summary>
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Holds the switch between the v2020q3 training-program routes and the older ones; it may
        /// be null, which IsTrainingProgramHistoryApi treats as enabled.
        /// </summary>
        private readonly ExperimentalContext experimentalContext;

        #region Constructors

        /// <summary>
        /// Stores the collaborators exactly as given; none is checked here, so each is first used,
        /// and can fail, inside the API method that needs it.
        /// </summary>
        public GroinBarApiService(
            IApiService apiService,
            IApiConfigurationService apiConfigurationService,
            IAuthenticationService authenticationService,
            ExperimentalContext experimentalContext
        )
        {
            this.apiService = apiService;
            this.apiConfigurationService = apiConfigurationService;
            this.authenticationService = authenticationService;
            this.experimentalContext = experimentalContext;
        }

        #endregion

        #region Data

        /// <summary>
        /// True when no ExperimentalContext was supplied, so with a null context
        /// AddTrainingProgramAsync, DeleteTrainingProgramAsync, GetTrainingProgramsAsync,
        /// AddTrainingRepetitionForceTraceAsync and AddTrainingSessionSummaryAsync take the v2020q3
        /// routes; only an explicit false sends them to the older versions.
        /// </summary>
        private bool IsTrainingProgramHistoryApi => experimentalContext?.IsTrainingProgramHistoryApi ?? true;

        #endregion

        #region Private helpers methods

        /// <summary>
        /// Returns the base address configured for a region code; every API method calls this once
        /// just before building its URL, and the result is the prefix of routes such as
        /// "{baseUri}/v2019q2/team/...".
        /// </summary>
        private async Task<string> GetBaseUriAsync(string regionCode)
        {
            // Ensures JSON deserialization methods are working on another thread.
            await Task.Delay(1).ConfigureAwait(false);

            // The configuration is requested on every call and not cached in this class, so a
            // change in the region's configuration is picked up by the next API call.
            var config = await apiConfigurationService.GetConfigForRegionAsync(regionCode).ConfigureAwait(false);
            return config.GroinbarApiBaseAddress;
        }

        #endregion

        #region Api methods

        /// <inheritdoc />
        /// <summary>
        /// Adds the complete Force Trace to the athlete test.
        /// </summary>
        public async Task<bool> AddForceTraceAsync(GroinBarAthleteTestForceTrace forceTrace,
            TeamRegion teamRegion,
            Guid athleteId, Guid testId, Guid testPositionId, bool useOfflineService = false)
        {
            // The test position id is not required here; it is only used below as a fallback when
            // the trace carries no position of its own.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning("AddForceTraceAsync: Parameters are empty");
                return false;
            }

            // A trace with an empty AthleteId is accepted and takes the athleteId argument; a
            // trace with a different non-empty id is refused so data is never posted under the
            // wrong athlete in the route.
            if (forceTrace.AthleteId != Guid.Empty && forceTrace.AthleteId != athleteId)
            {
                Log.Warning($"Athlete ID Mismatch {forceTrace.AthleteId} != {athleteId}");
                return false;
            }

            // Ids missing from the trace are filled from the arguments: with trace.TestPositionId
            // empty and testPositionId P, the DTO gets P; with trace.TestPositionId Q it keeps Q.
            // Every force sample is copied into a ForceDTO in order, with its Ticks.
            var dto = new AthleteTestForceTraceDTO
            {
                TestId = forceTrace.TestId,
                TestTypeId = forceTrace.TestTypeId,
                TestPositionId = forceTrace.TestPositionId == Guid.Empty
                    ? testPositionId
                    : forceTrace.TestPositionId,
                AthleteId = forceTrace.AthleteId == Guid.Empty
                    ? athleteId
                    : forceTrace.AthleteId,
                TestDateUTC = forceTrace.TestDateUTC,
                Forces = forceTrace.Forces.Select(f => new ForceDTO
                {
                    InnerLeftForce = f.InnerLeftForce,
                    InnerRightForce = f.InnerRightForce,
                    OuterLeftForce = f.OuterLeftForce,
                    OuterRightForce = f.OuterRightForce,
                    Ticks = f.Ticks
                }).ToArray(),
                Device = forceTrace.Device,
                Notes = forceTrace.Notes
            };

            // Resolved only after validation and DTO building, so rejected input never triggers a
            // configuration lookup.
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The athlete and test segments of the route come from the arguments, not from the
            // trace, and the caller's useOfflineService flag is passed through unchanged; the
            // method returns whatever boolean PostAsync reports.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/forcetrace",
                dto,
                useOfflineService,
                nameof(AddForceTraceAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddGroinBarTestTypeAsync(TestTypeWithPositionItem testType,
            TeamRegion teamRegion)
        {
            // Only a missing test type or an invalid team region is refused; an empty Id or Name
            // is still posted.
            if (testType is null || !teamRegion.IsValid)
            {
                Log.Warning($"{nameof(AddGroinBarTestTypeAsync)}: Parameters are empty");
                return false;
            }

            // An absent or empty position list becomes a null Positions property rather than an
            // empty array. Language is converted by casting, so the app enum and the DTO enum must
            // keep the same numeric values for each language.
            var dto = new TestTypeDTO
            {
                Id = testType.Id,
                Name = testType.Name,
                Language = (Groinbar.Core.DTO.V2019Q2.Language)testType.Language,
                Positions = testType.TestPositions == null || !testType.TestPositions.Any()
                    ? null
                    : testType.TestPositions.Select(tp =>
                        new TestPositionDTO { Id = tp.Id, Name = tp.Name, TestTypeId = tp.TestTypeId
                    }).ToArray(),
                InnerPaddlesAreActive = testType.InnerPaddlesAreActive,
                OuterPaddlesAreActive = testType.OuterPaddlesAreActive,
                InnerLeftDescription = testType.InnerLeftDescription,
                InnerRightDescription = testType.InnerRightDescription,
                OuterLeftDescription = testType.OuterLeftDescription,
                OuterRightDescription = testType.OuterRightDescription
            };

            // Relies on the DTO's ToString for the logged text.
            Log.Debug($"TestTypeDTO: {dto}");

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Unlike the trace and summary uploads, this call always passes true for
            // useOfflineService instead of taking it from the caller.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype",
                dto,
                true,
                nameof(AddGroinBarTestTypeAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTestBaselineAsync(AthleteTestBaseline baseline,
            TeamRegion teamRegion)
        {
            // All three ids of the baseline must be set because the route needs the athlete and
            // test type and the body carries the position; a null baseline is checked before any
            // of its members are read.
            if (!teamRegion.IsValid || baseline == null
                                    || baseline.AthleteId == Guid.Empty
                                    || baseline.TestTypeId == Guid.Empty
                                    || baseline.TestPositionId == Guid.Empty)
            {
                Log.Warning($"{nameof(AddTestBaselineAsync)}: Parameters are empty");
                // The null-conditional accesses keep this log line from throwing when baseline
                // itself is null; the prefix reads "is  null" for a null baseline and "is not
                // null" otherwise.
                Log.Warning($"Baseline data is {(baseline == null ? string.Empty : "not")} null, TeamId[{teamRegion.TeamId}], AthleteId[{baseline?.AthleteId}], TestTypeId[{baseline?.TestTypeId}], TestPositionId [{baseline?.TestPositionId}]");
                return false;
            }

            // A plain field-for-field copy of the four paddle forces, the three ids and the added
            // date; no values are adjusted.
            var dto = new AthleteTestBaselineDTO
            {
                AddedDateUTC = baseline.AddedDateUTC,
                AthleteId = baseline.AthleteId,
                InnerLeftForce = baseline.InnerLeftForce,
                InnerRightForce = baseline.InnerRightForce,
                OuterLeftForce = baseline.OuterLeftForce,
                OuterRightForce = baseline.OuterRightForce,
                TestPositionId = baseline.TestPositionId,
                TestTypeId = baseline.TestTypeId
            };

            Log.Debug($"TestBaseLine: {dto}");

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The route names only the athlete and test type; the test position reaches the server
            // only through the DTO body.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{baseline.AthleteId}/testtype/{baseline.TestTypeId}/baseline",
                dto,
                true,
                nameof(AddTestBaselineAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTestPositionAsync(TestPositionItem testPosition,
            TeamRegion teamRegion)
        {
            // Stricter than the test-type check: the position id, its name and its parent test
            // type id must all be present, since the route below is built from the ids.
            if (testPosition is null ||
                testPosition.Id == Guid.Empty ||
                string.IsNullOrEmpty(testPosition.Name) ||
                testPosition.TestTypeId == Guid.Empty ||
                !teamRegion.IsValid)
            {
                Log.Warning($"{nameof(AddTestPositionAsync)}: Parameters are empty");
                return false;
            }

            var dto = new TestPositionDTO
            {
                Id = testPosition.Id,
                Name = testPosition.Name,
                TestTypeId = testPosition.TestTypeId
            };

            Log.Debug($"TestPositionDTO: {dto}");

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The route is built from the DTO, whose ids were copied from testPosition just above,
            // so route and body always name the same type and position.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype/{dto.TestTypeId}/position/{dto.Id}",
                dto,
                true,
                nameof(AddTestPositionAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTestSummaryAsync(GroinBarAthleteTestSummary testSummary,
            TeamRegion teamRegion,
            Guid athleteId, Guid testId,
            Guid testPositionId, bool useOfflineService = false)
        {
            // Same gate as AddForceTraceAsync: region, athlete and test must be set, while an
            // empty testPositionId is allowed.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning($"{nameof(AddTestSummaryAsync)}: Parameters are empty");
                return false;
            }

            // An empty AthleteId in the summary is accepted and replaced below; a different
            // non-empty id refuses the upload.
            if (testSummary.AthleteId != Guid.Empty && testSummary.AthleteId != athleteId)
            {
                Log.Warning($"Athlete ID Mismatch {testSummary.AthleteId} != {athleteId}");
                return false;
            }

            // Position and athlete ids fall back to the arguments as in AddForceTraceAsync. Each
            // of the twelve impulse, average-force and max-force values goes through
            // ZeroIfInvalid, while the four repetition counts, notes and dates are copied
            // unchanged. A null Device is replaced by the fixed literal "ForceFrame".
            var dto = new AthleteTestSummaryDTO
            {
                TestId = testSummary.TestId,
                TestTypeId = testSummary.TestTypeId,
                TestPositionId = testSummary.TestPositionId == Guid.Empty
                    ? testPositionId
                    : testSummary.TestPositionId,
                AthleteId = testSummary.AthleteId == Guid.Empty
                    ? athleteId
                    : testSummary.AthleteId,
                TestDateUTC = testSummary.TestDateUTC,
                AddedUTC = testSummary.AddedUTC,
                OuterRightImpulse = testSummary.OuterRightImpulse.ZeroIfInvalid(),
                OuterLeftImpulse = testSummary.OuterLeftImpulse.ZeroIfInvalid(),
                OuterRightAvgForce = testSummary.OuterRightAvgForce.ZeroIfInvalid(),
                OuterLeftAvgForce = testSummary.OuterLeftAvgForce.ZeroIfInvalid(),
                OuterRightMaxForce = testSummary.OuterRightMaxForce.ZeroIfInvalid(),
                OuterLeftMaxForce = testSummary.OuterLeftMaxForce.ZeroIfInvalid(),
                InnerRightImpulse = testSummary.InnerRightImpulse.ZeroIfInvalid(),
                InnerLeftImpulse = testSummary.InnerLeftImpulse.ZeroIfInvalid(),
                InnerRightAvgForce = testSummary.InnerRightAvgForce.ZeroIfInvalid(),
                InnerLeftAvgForce = testSummary.InnerLeftAvgForce.ZeroIfInvalid(),
                InnerRightMaxForce = testSummary.InnerRightMaxForce.ZeroIfInvalid(),
                InnerLeftMaxForce = testSummary.InnerLeftMaxForce.ZeroIfInvalid(),
                Notes = testSummary.Notes,
                Device = testSummary.Device ?? "ForceFrame",
                InnerLeftRepetitions = testSummary.InnerLeftRepetitions,
                InnerRightRepetitions = testSummary.InnerRightRepetitions,
                OuterLeftRepetitions = testSummary.OuterLeftRepetitions,
                OuterRightRepetitions = testSummary.OuterRightRepetitions
            };

            // Base address for the summary's region, resolved after the payload is complete.
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Posted to the same athlete/test route family as the force trace, ending in
            // "summary", with the caller's offline flag.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/summary",
                dto,
                useOfflineService,
                nameof(AddTestSummaryAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTrainingProgramV2019Q2Async(TeamRegion teamRegion, TrainingProgram trainingProgram)
        {
            // Only the region and the presence of the program are checked; an empty program id or
            // name is not refused here.
            if (!teamRegion.IsValid || trainingProgram is null)
            {
                Log.Warning($"{nameof(AddTrainingProgramV2019Q2Async)}: Parameters are empty");
                return false;
            }

            // One exercise without an ExerciseConfig refuses the whole program, because its test
            // type and position ids would be missing. A null Exercises list yields false from "??
            // false" and is allowed through.
            if (trainingProgram.Exercises?.Any(x => x.ExerciseConfig == null) ?? false)
            {
                Log.Warning($"{nameof(AddTrainingProgramV2019Q2Async)}: ExerciseConfig not set");
                return false;
            }

            // ForceGoal carries the absolute goal for a Manual force target and the athlete
            // percentage for every other target: Manual with ForceGoal 250 sends 250, Max with
            // AthletePercentage 0.8 sends 0.8, and TrainingZone records which one it is. Order is
            // one-based from list position, so the third exercise gets 3. Exercises is assigned
            // the Select query itself, which runs when the DTO is enumerated.
            var dto = new TrainingProgramDTO
            {
                Id = trainingProgram.Id,
                Name = trainingProgram.Name,
                Exercises = trainingProgram.Exercises?.Select( (x, i) => new TrainingExerciseDTO
                {
                    ContractionTime = x.ContractionTime,
                    ForceGoal = x.ForceTarget.Value == Models.Enums.ForceTarget.Manual ? x.ForceGoal : x.AthletePercentage,
                    Id = x.Id,
                    TestTypeId = x.ExerciseConfig?.TestTypeId ?? Guid.Empty,
                    TestPositionId = x.ExerciseConfig?.TestPositionId ?? Guid.Empty,
                    TrainingPositionId = x.ExerciseConfig?.TestPositionId ?? Guid.Empty,
                    Laterality = (Groinbar.Core.DTO.V2019Q2.Laterality)x.Laterality,
                    Movement = x.Movement.ToMovementDTO(),
                    Joint = x.Joint.ToJointDTO(),
                    Order = i + 1,
                    Repetitions = x.Reps,
                    RestTime = x.RestTime,
                    RestTimeAfterSet = x.RestAfterSet,
                    Tolerance = x.Tolerance,
                    ToleranceUnit = x.ToleranceUnit,
                    TrainingZone = (Groinbar.Core.DTO.V2019Q2.ForceTarget)x.ForceTarget.Value
                })
            };

            // SpecifyKind only relabels each date as UTC without converting it, so a local 09:00
            // is sent as 09:00 UTC; GetTrainingProgramsV2019Q2Async relabels them back to Local,
            // so the clock value survives the round trip.
            dto.ScheduledDatesUTC = trainingProgram.DateTimes.Select( d=> DateTime.SpecifyKind(d, DateTimeKind.Utc)).ToArray();

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Always uses true for useOfflineService; the route has no program id because the id
            // travels in the body.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/program",
                dto,
                true,
                nameof(AddTrainingProgramV2019Q2Async),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// The v2019q2 upload of one repetition's raw force samples for a training session;
        /// AddTrainingRepetitionForceTraceAsync forwards here when IsTrainingProgramHistoryApi is
        /// false, without a flag, so useOfflineService is then false.
        /// </summary>
        public async Task<bool> AddTrainingRepetitionForceTraceV2019Q2Async(TrainingSessionRepetitionForceTrace forceTrace,
            TeamRegion teamRegion, Guid athleteId, Guid sessionId, bool useOfflineService = false)
        {
            // The trace, region, athlete and session must all be present; the repetition and
            // exercise ids inside the trace are not checked.
            if (forceTrace == null ||
                !teamRegion.IsValid || athleteId == Guid.Empty || sessionId == Guid.Empty)
            {
                Log.Warning($"{nameof(AddTrainingRepetitionForceTraceV2019Q2Async)}: Parameters are empty");
                return false;
            }

            // Carries the repetition and exercise ids plus every force sample copied in order into
            // ForceDTO, the same sample shape used for test force traces.
            var dto = new AthleteSessionRepetitionForceTraceDTO
            {
                RepetitionId = forceTrace.RepetitionId,
                ExerciseId = forceTrace.ExerciseId,
                Device = forceTrace.Device,
                RepetitionDateUTC = forceTrace.RepetitionDateUTC,
                Forces = forceTrace.Forces.Select(f => new ForceDTO
                {
                    InnerLeftForce = f.InnerLeftForce,
                    InnerRightForce = f.InnerRightForce,
                    OuterLeftForce = f.OuterLeftForce,
                    OuterRightForce = f.OuterRightForce,
                    Ticks = f.Ticks
                }).ToArray()
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The route names the athlete and session; the repetition is identified only by the
            // body.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/session/{sessionId}/forcetrace",
                dto,
                useOfflineService,
                nameof(AddTrainingRepetitionForceTraceV2019Q2Async),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<AppVersion> GetLatestVersionAsync(TeamRegion teamRegion)
        {
            // Everything, including the configuration lookup, sits in the try, so any exception is
            // logged and the method returns null instead of throwing.
            try
            {
                // The platform is fixed here, and interpolating the enum into the route below
                // inserts its member name as the last path segment.
                var platform = Groinbar.Core.DTO.V2019Q2.Platform.Windows;

                var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

                // No cancellation token is passed, so this request cannot be cancelled by the
                // caller.
                var version = await apiService.GetAsync<VersionDTO>(
                    $"{baseUri}/v2019q2/version/{platform}",
                    callingMethod: nameof(GetLatestVersionAsync),
                    regionCode:teamRegion.RegionCode
                ).ConfigureAwait(false);

                // A null DTO skips the mapping and reaches the final return null, the same result
                // as a caught exception.
                if (version != null)
                {
                    // Platform is converted by a numeric cast between the DTO enum and the app
                    // enum, so both must keep matching values.
                    var appVersion = new AppVersion
                    {
                        ForceUpdate = version.ForceUpdate,
                        LatestVersion = version.LatestVersion,
                        Notes = version.Notes,
                        Platform = (Prirarel.RalriVex.Core.Models.Enums.Platform)version.Platform,
                        RequiresUpdate = version.RequiresUpdate,
                        Version = version.Version
                    };
                    return appVersion;
                }

            }
            catch (Exception e)
            {
                // Logged at error level with the exception attached; the failure is then reported
                // to the caller only as null.
                Log.Error(e, $"{nameof(GetLatestVersionAsync)} Error");
            }

            return null;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> DeleteGroinBarTestTypeAsync(TestTypeItem testType,
            TeamRegion teamRegion)
        {
            // Only a null test type or an invalid region is refused; an empty Id would still
            // produce a route ending in an empty Guid.
            if (testType is null || !teamRegion.IsValid)
            {
                Log.Warning($"{nameof(DeleteGroinBarTestTypeAsync)}: Parameters are empty");
                return false;
            }

            Log.Debug($"TestType: {testType}");

            // Only the id, name and language are sent; positions, paddle flags and descriptions
            // are left unset in this DTO.
            var dto = new TestTypeDTO
            {
                Id = testType.Id,
                Language = (Groinbar.Core.DTO.V2019Q2.Language)testType.Language,
                Name = testType.Name
            };

            Log.Debug($"TestTypeDTO: {dto}");

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // This removal is sent with PostAsync and the reduced DTO to the test type's own route
            // rather than through DeleteAsync, always with useOfflineService true.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype/{testType.Id}",
                dto,
                true,
                nameof(DeleteGroinBarTestTypeAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> DeleteTestPositionAsync(Guid testPositionId,
            Guid testTypeId, TeamRegion teamRegion)
        {
            // Both ids appear in the route, so an empty one of either refuses the call.
            if (testPositionId == Guid.Empty || testTypeId == Guid.Empty || !teamRegion.IsValid)
            {
                Log.Warning($"{nameof(DeleteTestPositionAsync)}: Parameters are empty");
                return false;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Unlike the test-type removal, this one uses DeleteAsync with no body; it passes true
            // as the offline flag.
            var result = await apiService.DeleteAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype/{testTypeId}/position/{testPositionId}",
                true,
                nameof(DeleteTestPositionAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> DeleteTrainingProgramV2019Q2Async(TeamRegion teamRegion, Guid programId)
        {
            // An empty program id would name no program in the route, so it is refused.
            if (!teamRegion.IsValid || programId == Guid.Empty)
            {
                Log.Warning($"{nameof(DeleteTrainingProgramV2019Q2Async)}: Parameters are empty");
                return false;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Targets the v2019q2 program route; DeleteTrainingProgramAsync forwards here when
            // IsTrainingProgramHistoryApi is false.
            var result = await apiService.DeleteAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/program/{programId}",
                true,
                nameof(DeleteTrainingProgramV2019Q2Async),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<GroinBarAthleteTestForceTrace> GetForceTraceAsync(TeamRegion teamRegion,
            Guid athleteId, Guid testId, CancellationToken cancellationToken)
        {
            // Returns null both for bad arguments and, below, for a missing response, so callers
            // cannot tell the two apart from the result.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning($"{nameof(GetForceTraceAsync)}: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Honors the caller's cancellation token; the response is the force-trace DTO of the
            // route.
            var testSummary = await apiService.GetAsync<AthleteTestForceTraceDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/forcetrace",
                cancellationToken,
                callingMethod: nameof(GetForceTraceAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // A null response, whatever GetAsync's reason for it, ends here with null.
            if (testSummary == null)
            {
                return null;
            }

            // The reverse of the AddForceTraceAsync mapping: every ForceDTO becomes a
            // RawForceDataExtended with the same four forces and ticks, and the ids, date, device
            // and notes are copied as stored.
            var forceTrace = new GroinBarAthleteTestForceTrace
            {
                TestId = testSummary.TestId,
                TestTypeId = testSummary.TestTypeId,
                TestPositionId = testSummary.TestPositionId,
                AthleteId = testSummary.AthleteId,
                TestDateUTC = testSummary.TestDateUTC,
                Forces = testSummary.Forces.Select(f => new RawForceDataExtended {
                    InnerLeftForce = f.InnerLeftForce,
                    InnerRightForce = f.InnerRightForce,
                    OuterLeftForce = f.OuterLeftForce,
                    OuterRightForce = f.OuterRightForce,
                    Ticks = f.Ticks
                }).ToArray(),
                Device = testSummary.Device,
                Notes = testSummary.Notes
            };

            return forceTrace;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<TestPositionItem>> GetGroinBarTestPositionsAsync(TeamRegion teamRegion,
            Guid testTypeId, CancellationToken cancellationToken,
            ApiResponse apiResponse = null)
        {
            // An invalid region or empty test type returns null without calling the API.
            if (!teamRegion.IsValid || testTypeId == Guid.Empty)
            {
                Log.Warning($"{nameof(GetGroinBarTestTypesAsync)}: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The optional apiResponse object is handed to GetAsync unchanged, together with the
            // caller's cancellation token.
            var testPositions = await apiService.GetAsync<IEnumerable<TestPositionDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype/{testTypeId}/position",
                cancellationToken,
                apiResponse,
                nameof(GetGroinBarTestPositionsAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // Logs each DTO on its own line; when the response is null the concatenation adds
            // nothing after the header.
            Log.Debug("TestPositionDTOs:" + Environment.NewLine + (testPositions != null ? string.Join(Environment.NewLine, testPositions) : null));

            // An empty list is turned into null, so null means no data as well as failure.
            if (testPositions == null || !testPositions.Any())
            {
                return null;
            }

            // Each DTO becomes a TestPositionItem with the same id, name and parent test type id.
            return testPositions.Select(p => new TestPositionItem
                {
                    Id = p.Id,
                    Name = p.Name,
                    TestTypeId = p.TestTypeId
                })
                .ToList();
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<TestTypeWithPositionItem>> GetGroinBarTestTypesAsync(TeamRegion teamRegion,
            CancellationToken cancellationToken, ApiResponse apiResponse = null)
        {
            // Only the region is needed because the route lists every test type of the team.
            if (!teamRegion.IsValid)
            {
                Log.Warning($"{nameof(GetGroinBarTestTypesAsync)}: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Passes cancellation and the optional apiResponse object through to GetAsync.
            var testTypes = await apiService.GetAsync<IEnumerable<TestTypeDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype",
                cancellationToken,
                apiResponse,
                nameof(GetGroinBarTestTypesAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // Writes one line per test type as name(id) followed by its positions joined with
            // commas, for example a type A with positions B and C gives "A(1)B(2),C(3)"; the
            // null-conditional operators keep null types or positions from breaking the log line.
            if (testTypes != null) Log.Debug("Test Type DTOs:" + Environment.NewLine + string.Join(Environment.NewLine, testTypes.Select(t => $"{t?.Name}({t?.Id}){string.Join(",", t?.Positions?.Select(p => $"{p?.Name}({p?.Id})") ?? new string[0])}")));
            else Log.Debug("Empty Test Type DTOs");

            // As with positions, an empty list is reported as null rather than an empty
            // collection.
            if (testTypes == null || !testTypes.Any())
            {
                return null;
            }

            // A type without positions gets a null TestPositions; otherwise the positions are
            // wrapped in a new ObservableCollection. Language is a numeric cast from the DTO enum
            // back to the app enum.
            return testTypes.Select(t => new TestTypeWithPositionItem
                {
                    Id = t.Id,
                    Name = t.Name,
                    Language = (Models.Enums.Language)t.Language,
                    TestPositions = t.Positions == null || !t.Positions.Any()
                        ? null
                        : new ObservableCollection<TestPositionItem>(
                            t.Positions
                                .Select(p =>
                                    new TestPositionItem
                                    {
                                        Name = p.Name,
                                        Id = p.Id,
                                        TestTypeId = p.TestTypeId
                                    })),
                    WithBarAndFrame = t.WithBarAndFrame,
                    InnerPaddlesAreActive = t.InnerPaddlesAreActive,
                    OuterPaddlesAreActive = t.OuterPaddlesAreActive,
                    InnerLeftDescription = t.InnerLeftDescription,
                    InnerRightDescription = t.InnerRightDescription,
                    OuterLeftDescription = t.OuterLeftDescription,
                    OuterRightDescription = t.OuterRightDescription
                })
                .ToList();
        }

        /// <summary>
        /// Reads every baseline of one athlete for one test type, across positions;
        /// GetTestBaselineAsync reads the single baseline of one position.
        /// </summary>
        [Obsolete]
        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<AthleteTestBaseline>> GetTestBaselinesAsync(TeamRegion teamRegion,
            Guid athleteId, Guid testTypeId, CancellationToken cancellationToken)
        {
            // The second warning records all three ids so the empty one can be seen in the log.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                Log.Warning($"{nameof(GetTestBaselinesAsync)}: Parameters are empty");
                Log.Warning($"TeamId[{teamRegion.TeamId}] AthleteId[{athleteId}] TestTypeId[{testTypeId}]");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // No apiResponse object is passed here; only cancellation, the calling method name and
            // the region.
            var baselines = await apiService.GetAsync<IEnumerable<AthleteTestBaselineDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/baseline",
                cancellationToken,
                callingMethod: nameof(GetTestBaselinesAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // Null or empty results both return null.
            if (baselines == null || !baselines.Any())
            {
                return null;
            }

            // Each DTO is copied field for field into an AthleteTestBaseline, the reverse of the
            // AddTestBaselineAsync mapping.
            return baselines.Select(b =>
                    new AthleteTestBaseline
                    {
                        AddedDateUTC = b.AddedDateUTC,
                        AthleteId = b.AthleteId,
                        InnerLeftForce = b.InnerLeftForce,
                        InnerRightForce = b.InnerRightForce,
                        OuterLeftForce = b.OuterLeftForce,
                        OuterRightForce = b.OuterRightForce,
                        TestPositionId = b.TestPositionId,
                        TestTypeId = b.TestTypeId
                    }).ToList();
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<AthleteTestBaseline> GetTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken)
        {
            // All four identifiers are needed because each appears as a route segment.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty)
            {
                // Uses a Serilog message template, so the method name and ids are logged as named
                // properties rather than being formatted into the text.
                Log.Warning("{GetTestBaselinesAsync}({teamId},{athleteId},{testTypeId},{testPositionId}): Parameters are empty", nameof(GetTestBaselinesAsync), teamRegion.TeamId, athleteId, testTypeId, testPositionId);
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The route adds the position segment, so the server returns one baseline object
            // rather than a list.
            var baseline = await apiService.GetAsync<AthleteTestBaselineDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position/{testPositionId}/baseline",
                cancellationToken,
                callingMethod: nameof(GetTestBaselineAsync),
                regionCode: teamRegion.RegionCode
            ).ConfigureAwait(false);

            // No baseline stored for this position yields null.
            if (baseline == null)
                return null;

            // Same field-for-field copy as in GetTestBaselinesAsync.
            return new AthleteTestBaseline
            {
                AddedDateUTC = baseline.AddedDateUTC,
                AthleteId = baseline.AthleteId,
                InnerLeftForce = baseline.InnerLeftForce,
                InnerRightForce = baseline.InnerRightForce,
                OuterLeftForce = baseline.OuterLeftForce,
                OuterRightForce = baseline.OuterRightForce,
                TestPositionId = baseline.TestPositionId,
                TestTypeId = baseline.TestTypeId
            };
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<GroinBarAthleteTestHistory>> GetTestHistoryAsync(TeamRegion teamRegion,
            Guid athleteId, Guid testTypeId,
            Guid testPositionId, CancellationToken cancellationToken, int limit = 10)
        {
            // limit is placed in the route, so zero or a negative count is refused before any
            // request; with the default the route ends in "history/10".
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty ||
                testPositionId == Guid.Empty || limit < 1)
            {
                Log.Warning($"{nameof(GetTestHistoryAsync)}: Parameters are empty");
                Log.Warning($"TeamId[{teamRegion.TeamId}] AthleteId[{athleteId}] TestTypeId[{testTypeId}] TestPositionId[{testPositionId}] limit[{limit}]");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The server decides which tests fill the limit; the code does not sort or trim the
            // list.
            var tests = await apiService.GetAsync<IEnumerable<AthleteTestHistoryDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position/{testPositionId}/history/{limit}",
                cancellationToken,
                callingMethod: nameof(GetTestHistoryAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // An empty history is returned as null, not as an empty list.
            if (tests == null || !tests.Any())
            {
                return null;
            }

            // Only the ids, date and four max forces are kept per test; the DTO's other fields are
            // not read.
            return tests.Select(t => new GroinBarAthleteTestHistory
            {
                TestId = t.TestId,
                TestTypeId = t.TestTypeId,
                TestDateUTC = t.TestDateUTC,
                InnerLeftMaxForce = t.InnerLeftMaxForce,
                InnerRightMaxForce = t.InnerRightMaxForce,
                OuterLeftMaxForce = t.OuterLeftMaxForce,
                OuterRightMaxForce = t.OuterRightMaxForce
            }).ToList();
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<GroinBarAthleteTestSummary> GetTestSummaryAsync(TeamRegion teamRegion,
            Guid athleteId, Guid testId, CancellationToken cancellationToken)
        {
            // Same argument gate as GetForceTraceAsync.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning($"{nameof(GetTestSummaryAsync)}: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Reads the summary stored by AddTestSummaryAsync on the same route.
            var testSummary = await apiService.GetAsync<AthleteTestSummaryDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/summary",
                cancellationToken,
                callingMethod: nameof(GetTestSummaryAsync),
                regionCode:teamRegion.RegionCode
            ).ConfigureAwait(false);

            // A missing summary gives null.
            if (testSummary == null)
            {
                return null;
            }

            // Values are copied as stored, with no ZeroIfInvalid step on the way back, and Device
            // is not defaulted when it is null.
            var summary = new GroinBarAthleteTestSummary
            {
                TestId = testSummary.TestId,
                TestTypeId = testSummary.TestTypeId,
                AthleteId = testSummary.AthleteId,
                TestDateUTC = testSummary.TestDateUTC,
                AddedUTC = testSummary.AddedUTC,
                OuterRightImpulse = testSummary.OuterRightImpulse,
                OuterLeftImpulse = testSummary.OuterLeftImpulse,
                OuterRightAvgForce = testSummary.OuterRightAvgForce,
                OuterLeftAvgForce = testSummary.OuterLeftAvgForce,
                OuterRightMaxForce = testSummary.OuterRightMaxForce,
                OuterLeftMaxForce = testSummary.OuterLeftMaxForce,
                InnerRightImpulse = testSummary.InnerRightImpulse,
                InnerLeftImpulse = testSummary.InnerLeftImpulse,
                InnerRightAvgForce = testSummary.InnerRightAvgForce,
                InnerLeftAvgForce = testSummary.InnerLeftAvgForce,
                InnerRightMaxForce = testSummary.InnerRightMaxForce,
                InnerLeftMaxForce = testSummary.InnerLeftMaxForce,
                Notes = testSummary.Notes,
                Device = testSummary.Device,
                TestPositionId = testSummary.TestPositionId,
                InnerLeftRepetitions = testSummary.InnerLeftRepetitions,
                InnerRightRepetitions = testSummary.InnerRightRepetitions,
                OuterLeftRepetitions = testSummary.OuterLeftRepetitions,
                OuterRightRepetitions = testSummary.OuterRightRepetitions
            };

            return summary;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<TrainingProgram>> GetTrainingProgramsV2019Q2Async(TeamRegion teamRegion,
            CancellationToken cancellationToken, IGroinBarExerciseConfigFinder exerciseConfigFinder, ApiResponse apiResponse = null)
        {
            // The region is not validated here; any exception from the lookup, request or mapping
            // is caught below and turned into null.
            try
            {
                var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

                var trainingPrograms = await apiService.GetAsync<IEnumerable<TrainingProgramDTO>>(
                    $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/program",
                    cancellationToken,
                    apiResponse,
                    nameof(GetTrainingProgramsV2019Q2Async),
                    regionCode:teamRegion.RegionCode
                ).ConfigureAwait(false);

                // A null response falls through to return null, while an empty list returns an
                // empty array below, so callers can tell failure from no programs.
                if (trainingPrograms != null)
                {
                    if (!trainingPrograms.Any())
                    {
                        return new TrainingProgram[0];
                    }

                    // The first entry of ExerciseItem.ForceGoalUnits becomes every exercise's
                    // ForceGoalUnit, since the DTO carries no force unit; an empty list gives the
                    // element type's default.
                    var defaultForceGoalUnit = ExerciseItem.ForceGoalUnits.FirstOrDefault();
                    // Fallback tolerance unit, used only for exercises whose stored ToleranceUnit
                    // is null, empty or whitespace.
                    var defaultToleranceUnit = ExerciseItem.ToleranceUnits.FirstOrDefault();

                    // The reverse of the AddTrainingProgramV2019Q2Async mapping. Exercises are
                    // sorted by Order. For a Manual zone ForceGoal keeps the stored value and
                    // AthletePercentage becomes 0.75; for any other zone the stored value becomes
                    // AthletePercentage and ForceGoal is set to 100. Example: Max with 0.8 gives
                    // AthletePercentage 0.8, ForceGoal 100 and the max force target. A null finder
                    // or no match gives ExercisePosition.Invalid. Dates are relabeled Local;
                    // without dates the program gets today's local date.
                    var legacyTrainingPrograms =
                        trainingPrograms.Select(x =>
                            new TrainingProgram(x.Id, instanceId: null, name: x.Name,
                                exercises: x.Exercises?
                                    .OrderBy(e => e.Order)
                                    .Select(e => new ExerciseItem
                                    {
                                        AthletePercentage =
                                            e.TrainingZone != Groinbar.Core.DTO.V2019Q2.ForceTarget.Manual
                                                ? e.ForceGoal
                                                : 0.75,
                                        ContractionTime = e.ContractionTime,
                                        ForceGoal =
                                            e.TrainingZone == Groinbar.Core.DTO.V2019Q2.ForceTarget.Manual
                                                ? e.ForceGoal
                                                : 100d,
                                        ForceGoalUnit = defaultForceGoalUnit,
                                        ForceTarget = e.TrainingZone ==
                                                      Groinbar.Core.DTO.V2019Q2.ForceTarget.Average
                                            ? ForceTargetModel.GetAthleteRollingAverageForceTarget()
                                            : e.TrainingZone ==
                                              Groinbar.Core.DTO.V2019Q2.ForceTarget.Max
                                                ? ForceTargetModel.GetAthleteMaxForceTarget()
                                                : ForceTargetModel.GetManualForceTarget(),
                                        Id = e.Id,
                                        Laterality = (Models.Enums.Laterality)e.Laterality,
                                        Movement = e.Movement.ToMovementModel(),
                                        Joint = e.Joint.ToJointModel(),
                                        Reps = e.Repetitions,
                                        RestAfterSet = e.RestTimeAfterSet,
                                        Position = exerciseConfigFinder?.FindPosition(e.TestPositionId) ?? ExercisePosition.Invalid,
                                        RestTime = e.RestTime,
                                        Tolerance = e.Tolerance,
                                        ToleranceUnit = string.IsNullOrWhiteSpace(e.ToleranceUnit) ? defaultToleranceUnit : e.ToleranceUnit
                                    }),
                                dateTimes: x.ScheduledDatesUTC?.Select(d => DateTime.SpecifyKind(d, DateTimeKind.Local))
                                       ?? new List<DateTime>{ DateTime.Now.Date }.AsEnumerable(),
                                modifiedDate: DateTime.SpecifyKind(x.ModifiedDate, DateTimeKind.Utc))
                            )
                            .ToArray<TrainingProgram>();
                    // Returned as an array typed as the IList result; the instance id of each
                    // program is null on this route.
                    return legacyTrainingPrograms;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(GetTrainingProgramsV2019Q2Async)} Error");
            }

            return null;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTrainingSessionSummaryV2020Q1Async(TrainingSessionSummary summary,
            TeamRegion teamRegion, Guid athleteId, bool useOfflineService = false)
        {
            // Summary, region and athlete are checked; the ids inside the summary are not.
            if (summary == null ||
                !teamRegion.IsValid || athleteId == Guid.Empty)
            {
                Log.Warning($"{nameof(AddTrainingSessionSummaryAsync)}: Parameters are empty");
                return false;
            }

            // Every exercise and repetition is copied into V2020Q1 DTOs, and each repetition
            // carries both its parent's program exercise id and session exercise id so the server
            // can link it without the nesting. AthleteId comes from the summary while the route
            // uses the athleteId argument; the two are not compared.
            var dto = new Groinbar.Core.DTO.V2020Q1.AthleteSessionSummaryDTO()
            {
                AthleteId = summary.AthleteId,
                ProgramId = summary.ProgramId,
                Id = summary.SessionId,
                SessionDateUTC = summary.SessionDateUTC,
                Exercises = summary.Exercises.Select(e => new Groinbar.Core.DTO.V2020Q1.AthleteSessionExerciseSummaryDTO
                {
                    Id = e.Id,
                    ProgramExerciseId = e.ExerciseId,
                    ExerciseDateUTC = e.ExerciseDateUTC,
                    Repetitions = e.Repetitions.Select(r => new Groinbar.Core.DTO.V2020Q1.AthleteSessionRepetitionSummaryDTO
                    {
                        Id = r.Id,
                        ProgramExerciseId = e.ExerciseId,
                        SessionExerciseId = e.Id,
                        Repetition = r.Repetition,
                        RepetitionDateUTC = r.RepetitionDateUTC,
                        StabilityLeft = r.StabilityLeft,
                        StabilityRight = r.StabilityRight,
                        TimeInZoneLeft = r.TimeInZoneLeft,
                        TimeInZoneRight = r.TimeInZoneRight,
                        ImpulseLeft = r.ImpulseLeft,
                        ImpulseRight = r.ImpulseRight
                    }).ToArray()
                }).ToArray()
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The caller's useOfflineService flag is passed through;
            // AddTrainingSessionSummaryAsync forwards here with false when
            // IsTrainingProgramHistoryApi is false.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2020q1/team/{teamRegion.TeamId}/athlete/{athleteId}/session",
                dto,
                useOfflineService,
                nameof(AddTrainingSessionSummaryV2020Q1Async),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddAthleteTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, BarPosition barPosition, Models.PaddlePosition paddlePosition, FootPositionWithImage footPosition, RotationPosition rotationPosition)
        {
            // All four ids in the route and all four position objects must be present, because
            // each object is dereferenced when the DTO is built.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || testPositionId == Guid.Empty || barPosition == null || rotationPosition == null || paddlePosition == null || footPosition == null)
            {
                Log.Warning($"{nameof(AddAthleteTestPositionAsync)}: Parameters are empty");
                return false;
            }

            // Placeholders and arguments appear in the same order, so each position is logged
            // under its own property name.
            Log.Information("API: Posting Athlete {AthleteId} test position (Bar: {BarPosition}, Paddle: {PaddlePosition}, Foot: {FootPosition}, Rotation: {rotationPosition}) for Test Type {TestTypeId}", athleteId, barPosition, paddlePosition, footPosition, rotationPosition, testTypeId);

            // A missing rotation value becomes the default of its value type through
            // GetValueOrDefault; paddle and foot positions are converted to their DTO enums by
            // extension methods.
            var dto = new Groinbar.Core.DTO.V2020Q2.AthleteTestPositionDTO(athleteId, testTypeId, testPositionId, barPosition.BarPositionID, rotationPosition.RotationPositionValue.GetValueOrDefault(), paddlePosition.PaddlePositionId.ToPaddlePositionDTO(), footPosition.FootPositionId.ToFootPositionDTO());

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The named argument fixes useOfflineService to true while the remaining arguments
            // stay positional.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2020q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position/{testPositionId}",
                dto,
                useOfflineService: true,
                nameof(AddAthleteTestPositionAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<GroinBarDevicePosition> GetAthleteTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, Guid testPositionId, CancellationToken cancellationToken)
        {
            // No argument checks: empty ids or an invalid region go straight into the route below.
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Reads the record written by AddAthleteTestPositionAsync on the same v2020q2 route.
            var testPosition = await apiService.GetAsync<Groinbar.Core.DTO.V2020Q2.AthleteTestPositionDTO>(
                $"{baseUri}/v2020q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position/{testPositionId}",
                cancellationToken,
                callingMethod: nameof(GetAthleteTestPositionAsync),
                regionCode: teamRegion.RegionCode
            ).ConfigureAwait(false);

            // Only a non-null response is converted; paddle and foot values go back through the
            // inverse extension methods.
            if (testPosition != null)
            {
                // Bar height and rotation come back as stored, so a rotation that was missing when
                // posted comes back as its default value.
                return new GroinBarDevicePosition(
                    testPosition.AthleteId,
                    testPosition.TestTypeId,
                    testPosition.TestPositionId,
                    testPosition.BarHeight,
                    testPosition.PaddlePosition.ToPaddlePositionId(),
                    testPosition.FootPosition.ToFootPositionId(),
                    testPosition.BarRotation);
            }

            // A missing record yields null.
            return null;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<ExerciseConfigs> GetGroinBarExerciseConfigsAsync(TeamRegion teamRegion)
        {
            var isLoggedIn = authenticationService.IsLoggedIn;
            // The route has no team segment, so the same configuration list is requested for every
            // team in the region.
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var urlEndpoint = $"{baseUri}/v2020q2/exerciseconfigs";

            // No cancellation token is passed for this request.
            var versionedExerciseConfigsDto = await apiService.GetAsync<VersionedExerciseConfigsDTO>(
                urlEndpoint,
                callingMethod: nameof(GetGroinBarExerciseConfigsAsync),
                regionCode: teamRegion.RegionCode
            ).ConfigureAwait(false);

            // Logs the DTO's ToString under the DTO type name.
            Log.Debug($"{nameof(VersionedExerciseConfigsDTO)}:{Environment.NewLine}{versionedExerciseConfigsDto}");

            // A null response returns null before Configs is touched.
            if (versionedExerciseConfigsDto == null)
            {
                return null;
            }

            // Null entries are dropped before conversion so one empty slot does not stop the
            // others; the server's version number is kept with the converted list.
            var exerciseConfigs = new ExerciseConfigs(
                versionedExerciseConfigsDto.Version,
                versionedExerciseConfigsDto.Configs
                    .Where(c => c != null)
                    .Select(c => c.ToExerciseConfig()));

            return exerciseConfigs;
        }

        /// <summary>
        /// Requests only the integer version of the exercise configurations from the
        /// "exerciseconfigs/version" route, and logs and returns it unchanged.
        /// </summary>
        public async Task<int> GetGroinBarExerciseConfigsVersionAsync(TeamRegion teamRegion)
        {
            var isLoggedIn = authenticationService.IsLoggedIn;
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var urlEndpoint = $"{baseUri}/v2020q2/exerciseconfigs/version";

            // The result type is int, so whatever GetAsync returns when it gets no value is passed
            // straight to the caller.
            var version = await apiService.GetAsync<int>(
                urlEndpoint,
                callingMethod: nameof(GetGroinBarExerciseConfigsVersionAsync),
                regionCode: teamRegion.RegionCode
            ).ConfigureAwait(false);

            Log.Debug($"{nameof(GetGroinBarExerciseConfigsVersionAsync)}: {version}");

            return version;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTrainingProgramAsync(TeamRegion teamRegion, TrainingProgram trainingProgram)
        {
            // With the flag off the whole call, including its own validation, is handled by the
            // v2019q2 method.
            if (!IsTrainingProgramHistoryApi)
            {
                return await AddTrainingProgramV2019Q2Async(teamRegion, trainingProgram);
            }

            // Validation runs after the routing decision, so each route keeps its own checks.
            if (!teamRegion.IsValid || trainingProgram is null)
            {
                Log.Warning($"{nameof(AddTrainingProgramAsync)}: Parameters are empty");
                return false;
            }

            // Returns null when any exercise lacks an ExerciseConfig; that case has already been
            // logged and ends here with false.
            var dto = ToTrainingProgramUpdateDTO(trainingProgram);
            if (dto == null)
            {
                return false;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode);

            // Posts the update DTO and reads back the created program instance, which carries the
            // server's instance id and modified date.
            var result = await apiService.PostAndGetResponseAsync<TrainingProgramUpdateDTO, TrainingProgramInstanceDTO>(
                $"{baseUri}/v2020q3/team/{teamRegion.TeamId}/program",
                dto,
                true,
                nameof(AddTrainingProgramAsync),
                teamRegion.RegionCode);

            // No instance in the response counts as failure, even if the request itself may have
            // been received.
            if (result == null)
            {
                return false;
            }

            // Only on success is the caller's program updated with the server's instance id and
            // modified date.
            trainingProgram.InstanceId = result.Id;
            trainingProgram.ModifiedDate = result.ModifiedDate;

            return true;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> DeleteTrainingProgramAsync(TeamRegion teamRegion, Guid programId)
        {
            // With the flag off the request goes to the v2019q2 program route instead.
            if (!IsTrainingProgramHistoryApi)
            {
                return await DeleteTrainingProgramV2019Q2Async(teamRegion, programId);
            }

            // Checked only on the v2020q3 path; the v2019q2 method has its own identical check.
            if (!teamRegion.IsValid || programId == Guid.Empty)
            {
                Log.Warning($"{nameof(DeleteTrainingProgramAsync)}: Parameters are empty");
                return false;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The v2020q3 route has the same shape as the v2019q2 one, differing only in the
            // version segment.
            var result = await apiService.DeleteAsync(
                $"{baseUri}/v2020q3/team/{teamRegion.TeamId}/program/{programId}",
                true,
                nameof(DeleteTrainingProgramAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<IList<TrainingProgram>> GetTrainingProgramsAsync(TeamRegion teamRegion,
            CancellationToken cancellationToken, IGroinBarExerciseConfigFinder exerciseConfigFinder, ApiResponse apiResponse = null)
        {
            // With the flag off the older method handles the request, including its own exception
            // handling.
            if (!IsTrainingProgramHistoryApi)
            {
                return await GetTrainingProgramsV2019Q2Async(teamRegion, cancellationToken, exerciseConfigFinder, apiResponse);
            }

            // As in the older method, any exception is logged and turned into null.
            try
            {
                var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

                // Each returned item is a program instance whose ProgramId names the program and
                // whose Id names the instance.
                var trainingPrograms = await apiService.GetAsync<IEnumerable<TrainingProgramInstanceDTO>>(
                    $"{baseUri}/v2020q3/team/{teamRegion.TeamId}/program",
                    cancellationToken,
                    apiResponse,
                    nameof(GetTrainingProgramsAsync),
                    regionCode:teamRegion.RegionCode
                ).ConfigureAwait(false);

                // Null falls through to null, and an empty list gives an empty array.
                if (trainingPrograms != null)
                {
                    if (!trainingPrograms.Any())
                    {
                        return new TrainingProgram[0];
                    }

                    // Default force-goal unit for every exercise, since the DTO carries none.
                    var defaultForceGoalUnit = ExerciseItem.ForceGoalUnits.FirstOrDefault();
                    // On this route every exercise gets this tolerance unit; the DTO's own unit is
                    // not read.
                    var defaultToleranceUnit = ExerciseItem.ToleranceUnits.FirstOrDefault();

                    // Same force-goal and zone mapping as the v2019q2 reader, with three
                    // differences: the program is built from ProgramId plus the instance Id;
                    // Position casts -1 to ExercisePosition when the finder is null or finds
                    // nothing; and ToleranceUnit is always the default. Dates are relabeled Local,
                    // and the program gets today's local date when the server sends none.
                    var legacyTrainingPrograms =
                        trainingPrograms.Select(x =>
                            new TrainingProgram(x.ProgramId, x.Id, name: x.Name,
                                exercises: x.Exercises?
                                    .OrderBy(e => e.Order)
                                    .Select(e => new ExerciseItem
                                    {
                                        AthletePercentage =
                                            e.TrainingZone != Groinbar.Core.DTO.V2019Q2.ForceTarget.Manual
                                                ? e.ForceGoal
                                                : 0.75,
                                        ContractionTime = e.ContractionTime,
                                        ForceGoal =
                                            e.TrainingZone == Groinbar.Core.DTO.V2019Q2.ForceTarget.Manual
                                                ? e.ForceGoal
                                                : 100d,
                                        ForceGoalUnit = defaultForceGoalUnit,
                                        ForceTarget = e.TrainingZone ==
                                                      Groinbar.Core.DTO.V2019Q2.ForceTarget.Average
                                            ? ForceTargetModel.GetAthleteRollingAverageForceTarget()
                                            : e.TrainingZone ==
                                              Groinbar.Core.DTO.V2019Q2.ForceTarget.Max
                                                ? ForceTargetModel.GetAthleteMaxForceTarget()
                                                : ForceTargetModel.GetManualForceTarget(),
                                        Id = e.Id,
                                        Laterality = (Models.Enums.Laterality)e.Laterality,
                                        Movement = e.Movement.ToMovementModel(),
                                        Joint = e.Joint.ToJointModel(),
                                        Reps = e.Repetitions,
                                        RestAfterSet = e.RestTimeAfterSet,
                                        Position = (ExercisePosition)((int?)exerciseConfigFinder?.FindPosition(e.TestPositionId) ?? -1),
                                        RestTime = e.RestTime,
                                        Tolerance = e.Tolerance,
                                        ToleranceUnit = defaultToleranceUnit
                                    }),
                                dateTimes: x.ScheduledDatesUTC?.Select(d => DateTime.SpecifyKind(d, DateTimeKind.Local))
                                       ?? new List<DateTime>{ DateTime.Now.Date }.AsEnumerable(),
                                modifiedDate: DateTime.SpecifyKind(x.ModifiedDate, DateTimeKind.Utc))
                            )
                            .ToArray<TrainingProgram>();
                    // Returned as an array typed as the IList result.
                    return legacyTrainingPrograms;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(GetTrainingProgramsAsync)} Error");
            }

            return null;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTrainingRepetitionForceTraceAsync(TrainingSessionRepetitionForceTrace forceTrace,
            TeamRegion teamRegion, Guid athleteId, Guid sessionId)
        {
            // The v2019q2 method is called without a flag, so it uses useOfflineService false.
            if (!IsTrainingProgramHistoryApi)
            {
                return await AddTrainingRepetitionForceTraceV2019Q2Async(forceTrace, teamRegion,athleteId, sessionId);
            }

            // Same gate as the v2019q2 method; the repetition and exercise ids are not checked.
            if (forceTrace == null ||
                !teamRegion.IsValid || athleteId == Guid.Empty || sessionId == Guid.Empty)
            {
                Log.Warning($"{nameof(AddTrainingRepetitionForceTraceAsync)}: Parameters are empty");
                return false;
            }

            // Built exactly as in the v2019q2 method; only the route version differs.
            var dto = new AthleteSessionRepetitionForceTraceDTO
            {
                RepetitionId = forceTrace.RepetitionId,
                ExerciseId = forceTrace.ExerciseId,
                Device = forceTrace.Device,
                RepetitionDateUTC = forceTrace.RepetitionDateUTC,
                Forces = forceTrace.Forces.Select(f => new ForceDTO
                {
                    InnerLeftForce = f.InnerLeftForce,
                    InnerRightForce = f.InnerRightForce,
                    OuterLeftForce = f.OuterLeftForce,
                    OuterRightForce = f.OuterRightForce,
                    Ticks = f.Ticks
                }).ToArray()
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The offline flag is fixed to false on this route.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2020q3/team/{teamRegion.TeamId}/athlete/{athleteId}/session/{sessionId}/forcetrace",
                dto,
                false,
                nameof(AddTrainingRepetitionForceTraceAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <inheritdoc cref="IGroinBarApiService"/>
        public async Task<bool> AddTrainingSessionSummaryAsync(TrainingSessionSummary summary, TeamRegion teamRegion,
            Guid athleteId)
        {
            // The V2020Q1 method is called with useOfflineService false, matching the fixed false
            // below.
            if (!IsTrainingProgramHistoryApi)
            {
                return await AddTrainingSessionSummaryV2020Q1Async(summary, teamRegion, athleteId, false);
            }

            // Besides the usual arguments, the summary must name either an existing program
            // instance or carry the program itself, or the session could not be linked to a
            // program.
            if (summary == null ||
                !teamRegion.IsValid ||
                athleteId == Guid.Empty ||
                (string.IsNullOrEmpty(summary.ProgramInstanceId) && summary.TrainingProgram is null))
            {
                Log.Warning($"{nameof(AddTrainingSessionSummaryAsync)}: Parameters are empty");
                return false;
            }

            var trainingProgram = summary.TrainingProgram;
            // An existing instance id wins over the program object: with id "abc" and a program,
            // only "abc" is sent; with no id and a program, the program is converted into an
            // update DTO; the case with neither was refused above.
            var hasInstance = trainingProgram is null || !string.IsNullOrEmpty(summary.ProgramInstanceId);
            var programInstanceId = hasInstance ? summary.ProgramInstanceId : null;
            var programUpdate = hasInstance ? null : ToTrainingProgramUpdateDTO(trainingProgram);
            // Reached when the program could not be converted because an exercise lacks its
            // ExerciseConfig.
            if (string.IsNullOrEmpty(programInstanceId) && programUpdate is null)
            {
                Log.Warning($"{nameof(AddTrainingSessionSummaryAsync)}: Program instance not available");
                return false;
            }

            // Exactly one of ProgramInstanceId and ProgramUpdate is set; exercises and repetitions
            // use the same V2020Q1 DTOs and parent-id linking as
            // AddTrainingSessionSummaryV2020Q1Async.
            var dto = new TrainingSessionSummaryDTO()
            {
                Id = summary.SessionId,
                AthleteId = summary.AthleteId,
                ProgramInstanceId = programInstanceId,
                ProgramUpdate = programUpdate,
                SessionDateUTC = summary.SessionDateUTC,
                Exercises = summary.Exercises.Select(e => new Groinbar.Core.DTO.V2020Q1.AthleteSessionExerciseSummaryDTO
                {
                    Id = e.Id,
                    ProgramExerciseId = e.ExerciseId,
                    ExerciseDateUTC = e.ExerciseDateUTC,
                    Repetitions = e.Repetitions.Select(r => new Groinbar.Core.DTO.V2020Q1.AthleteSessionRepetitionSummaryDTO
                    {
                        Id = r.Id,
                        ProgramExerciseId = e.ExerciseId,
                        SessionExerciseId = e.Id,
                        Repetition = r.Repetition,
                        RepetitionDateUTC = r.RepetitionDateUTC,
                        StabilityLeft = r.StabilityLeft,
                        StabilityRight = r.StabilityRight,
                        TimeInZoneLeft = r.TimeInZoneLeft,
                        TimeInZoneRight = r.TimeInZoneRight,
                        ImpulseLeft = r.ImpulseLeft,
                        ImpulseRight = r.ImpulseRight
                    }).ToArray()
                }).ToArray()
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // Sent to the v2020q3 session route with the offline flag fixed to false.
            var result = await apiService.PostAsync(
                $"{baseUri}/v2020q3/team/{teamRegion.TeamId}/athlete/{athleteId}/session",
                dto,
                false,
                nameof(AddTrainingSessionSummaryAsync),
                teamRegion.RegionCode
            ).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Shared by AddTrainingProgramAsync and AddTrainingSessionSummaryAsync; returns null after
        /// a warning when any exercise lacks an ExerciseConfig, and both callers turn that null
        /// into false.
        /// </summary>
        private TrainingProgramUpdateDTO ToTrainingProgramUpdateDTO(TrainingProgram trainingProgram)
        {
            // A null Exercises list passes this check, and the DTO then gets a null Exercises
            // array.
            if (trainingProgram.Exercises?.Any(x => x.ExerciseConfig == null) ?? false)
            {
                Log.Warning($"{nameof(ToTrainingProgramUpdateDTO)}: ExerciseConfig not set");
                return null;
            }

            // Same exercise mapping as the v2019q2 post: ForceGoal holds the absolute goal for
            // Manual targets and the athlete percentage otherwise, and Order is one-based. Here
            // the exercises are copied into an array at once rather than kept as a query.
            var dto = new TrainingProgramUpdateDTO
            {
                Id = trainingProgram.Id,
                Name = trainingProgram.Name,
                Exercises = trainingProgram.Exercises?.Select((x, i) => new TrainingProgramExerciseDTO
                {
                    Id = x.Id,
                    ContractionTime = x.ContractionTime,
                    ForceGoal = x.ForceTarget.Value == Models.Enums.ForceTarget.Manual ? x.ForceGoal : x.AthletePercentage,
                    TrainingZone = (Groinbar.Core.DTO.V2019Q2.ForceTarget)x.ForceTarget.Value,
                    Laterality = (Groinbar.Core.DTO.V2019Q2.Laterality)x.Laterality,
                    Movement = x.Movement.ToMovementDTO(),
                    Joint = x.Joint.ToJointDTO(),
                    Order = i + 1,
                    Repetitions = x.Reps,
                    RestTime = x.RestTime,
                    RestTimeAfterSet = x.RestAfterSet,
                    Tolerance = x.Tolerance,
                    TestTypeId = x.ExerciseConfig?.TestTypeId ?? Guid.Empty,
                    TestPositionId = x.ExerciseConfig?.TestPositionId ?? Guid.Empty,
                }).ToArray()
            };

            // Relabels the local dates as UTC without shifting their clock values, matching the
            // older add method and the Local relabel in both readers.
            dto.ScheduledDatesUTC = trainingProgram.DateTimes.Select( d=> DateTime.SpecifyKind(d, DateTimeKind.Utc)).ToArray();
            // A known modified date goes through ToUniversalTime, which shifts Local and
            // Unspecified values and leaves Utc values as they are; a program never saved before
            // gets the current UTC time.
            dto.ModifiedDate = trainingProgram.ModifiedDate?.ToUniversalTime() ?? DateTime.UtcNow;

            return dto;
        }

        #endregion
    }
}
