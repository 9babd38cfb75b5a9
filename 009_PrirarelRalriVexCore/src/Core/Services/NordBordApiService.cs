/*
 * Converts the app's NordBord test models into v2019q2 transfer objects and sends them to a
 * regional web API, and turns API responses back into app models. Each public call first resolves
 * the region's base address through GetBaseUriAsync. It then builds a route from the team id plus
 * athlete, test or test-type ids, and hands the request to apiService. Write methods return the
 * boolean from PostAsync. Read methods return null when input is rejected or no response comes
 * back. Most public methods check TeamRegion.IsValid and non-empty Guids first, logging a warning
 * and returning early when they fail.
 */
using Serilog;
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.Nordbord.Core.DTO.V2019Q2;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public class NordBordApiService : INordBordApiService
    {
        /// <summary>
        /// Performs the HTTP GET and POST calls. Every request in this class goes through it,
        /// tagged with the calling method's name and the region code.
        /// </summary>
        private readonly IApiService apiService;
        /// <summary>
        /// Supplies per-region configuration; only its NordbordApiBaseAddress is read, in
        /// GetBaseUriAsync.
        /// </summary>
        private readonly IApiConfigurationService apiConfigurationService;
        private readonly IFileService fileService;

        public NordBordApiService (
            IApiService apiService,
            IApiConfigurationService apiConfigurationService,
            IFileService fileService)
        {
            this.apiService = apiService;
            this.apiConfigurationService = apiConfigurationService;
            this.fileService = fileService;
        }

        /// <summary>
        /// Posts one raw force trace under the given athlete and test. The route ids come from the
        /// parameters, while the DTO body takes TestId and TestTypeId from the trace itself.
        /// </summary>
        public async Task<bool> AddForceTraceAsync (NordBordAthleteTestForceTrace forceTrace, TeamRegion teamRegion, Guid athleteId, Guid testId, bool useOfflineService = false)
        {
            // An invalid region or an empty athlete or test id rejects the call before any network
            // work; the result is false, not an exception.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning("AddForceTraceAsync: Parameters are empty");
                return false;
            }
            // An empty AthleteId on the trace is accepted and filled from the route below. A
            // non-empty one must equal the route's athleteId. For example, a trace carrying
            // athlete A posted with athleteId B is refused.
            if (forceTrace.AthleteId != Guid.Empty && forceTrace.AthleteId != athleteId)
            {
                Log.Warning($"Athlete ID Mismatch {forceTrace.AthleteId} != {athleteId}");
                return false;
            }

            // Each force sample is copied field by field into a ForceDTO. ToArray builds the array
            // now, so the DTO does not depend on later changes to the source sequence.
            var dto = new AthleteTestForceTraceDTO
            {
                TestId = forceTrace.TestId,
                TestTypeId = forceTrace.TestTypeId,
                AthleteId = forceTrace.AthleteId == Guid.Empty ? athleteId : forceTrace.AthleteId,
                TestDateUTC = forceTrace.TestDateUTC,
                Forces = forceTrace.Forces.Select(f => new ForceDTO
                {
                    LeftForce = f.LeftForce,
                    RightForce = f.RightForce,
                    Ticks = f.Ticks
                }).ToArray(),
                Device = forceTrace.Device,
                Notes = forceTrace.Notes
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            
            // useOfflineService is forwarded from the caller. The test-type, baseline and position
            // posts pass a fixed true in this position instead.
            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/forcetrace",
                dto, useOfflineService, nameof(AddForceTraceAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Posts a group of test-type items one at a time. The group must all carry the same Id, so
        /// two items with Id A are accepted, but one with A and one with B is rejected.
        /// </summary>
        public async Task<bool> AddNordBordTestTypeAsync(IEnumerable<TestTypeItem> testTypes, TeamRegion teamRegion)
        {
            // testTypes is enumerated several times (Any, FirstOrDefault, All, foreach). A lazily
            // built sequence is therefore evaluated again on each pass.
            if (testTypes == null || !testTypes.Any() || !teamRegion.IsValid)
            {
                Log.Warning("AddNordBordTestTypeAsync: Parameters are empty");
                return false;
            }
            var testTypeId = testTypes.FirstOrDefault().Id;
            // A mixed-Id group returns false without logging and without sending anything.
            if (!testTypes.All(t => t.Id == testTypeId)) return false;

            // Posts run in order and stop at the first failure. Items already posted stay posted,
            // so a false result can mean partial completion.
            foreach (var testType in testTypes)
            {
                var success = await AddNordBordTestTypeAsync(testType, teamRegion);
                if (!success)
                {
                    Log.Warning($"Unable to complete {nameof(AddNordBordTestTypeAsync)} on {testType}");
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Posts a single test type to the team's testtype collection route.
        /// </summary>
        public async Task<bool> AddNordBordTestTypeAsync(TestTypeItem testType, TeamRegion teamRegion)
        {
            if (testType == null || !teamRegion.IsValid)
            {
                Log.Warning("AddNordBordTestTypeAsync: Parameters are empty");
                return false;
            }
            // The language is cast between the model enum and the DTO enum by underlying numeric
            // value, so both enums must keep the same numbering.
            var dto = new TestTypeDTO
            {
                Id = testType.Id,
                Name = testType.Name,
                Language = (Language)testType.Language,
            };
            Log.Debug($"TestTypeDTO: {dto}");
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype",
                dto, true, nameof(AddNordBordTestTypeAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Posts a left/right baseline force pair for one athlete and test type.
        /// </summary>
        public async Task<bool> AddTestBaselineAsync(ForceSet forceSet, TeamRegion teamRegion, Guid athleteId, Guid testTypeId)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || forceSet == null)
            {
                Log.Warning("AddTestBaselineAsync: Parameters are empty");
                return false;
            }


            // AddedDateUTC comes from the ForceSet's DateTimeOffset converted to UTC. For example,
            // 14:00+02:00 is stored as 12:00 UTC, and GetTestBaselineAsync turns it back into
            // local time.
            var dto = new AthleteTestBaselineDTO
            {
                AthleteId = athleteId,
                TestTypeId = testTypeId,
                AddedDateUTC = forceSet.Date.UtcDateTime,
                LeftForce = forceSet.Left,
                RightForce = forceSet.Right
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/baseline",
                dto, true, nameof(AddTestBaselineAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Posts the knee position number for an athlete and test type. Unlike the other writers,
        /// it makes no parameter checks before building the route.
        /// </summary>
        public async Task<bool> AddTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, int kneePosition)
        {
            var dto = new AthleteTestPositionDTO
            {
                AthleteId = athleteId,
                KneePosition = kneePosition,
                TestTypeId = testTypeId
            };


            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position",
                dto, true, nameof(AddTestPositionAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Follows the same rules as AddForceTraceAsync: region and ids are validated, a mismatched
        /// non-empty AthleteId is refused, and an empty one is filled from the route.
        /// </summary>
        public async Task<bool> AddTestSummaryAsync (NordBordAthleteTestSummary testSummary, TeamRegion teamRegion, Guid athleteId, Guid testId, bool useOfflineService = false)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning("AddTestSummaryAsync: Parameters are empty");
                return false;
            }
            if (testSummary.AthleteId != Guid.Empty && testSummary.AthleteId != athleteId)
            {
                Log.Warning($"Athlete ID Mismatch {testSummary.AthleteId} != {athleteId}");
                return false;
            }

            // TeamId is taken from the region rather than from the summary.
            var dto = new AthleteTestSummaryDTO
            {
                TeamId = teamRegion.TeamId,
                TestId = testSummary.TestId,
                TestTypeId = testSummary.TestTypeId,
                AthleteId = testSummary.AthleteId == Guid.Empty ? athleteId : testSummary.AthleteId,
                TestDateUTC = testSummary.TestDateUTC,
                AddedUTC = testSummary.AddedUTC,
                LeftMaxForce = testSummary.LeftMaxForce,
                LeftAvgForce = testSummary.LeftAvgForce,
                LeftTorque = testSummary.LeftTorque,
                LeftImpulse = testSummary.LeftImpulse,
                RightMaxForce = testSummary.RightMaxForce,
                RightAvgForce = testSummary.RightAvgForce,
                RightTorque = testSummary.RightTorque,
                RightImpulse = testSummary.RightImpulse,
                Notes = testSummary.Notes,
                Device = testSummary.Device ?? "NordBord",
                LeftRepetitions = testSummary.LeftRepetitions,
                RightRepetitions = testSummary.RightRepetitions,
                LeftCalibration = testSummary.LeftCalibration,
                RightCalibration = testSummary.RightCalibration
            };

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/summary",
                dto, useOfflineService, nameof(AddTestSummaryAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Asks the API for the newest app version for a fixed platform. Any exception during the
        /// lookup is logged and turned into a null result.
        /// </summary>
        public async Task<AppVersion> GetLatestVersionAsync(TeamRegion teamRegion)
        {
            try
            {
                // The platform is fixed here, and its enum name is interpolated into the route,
                // for example .../version/Windows.
                var platform = Prirarel.Nordbord.Core.DTO.V2019Q2.Platform.Windows;
                var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

                var response = await apiService.GetAsync<VersionDTO>(
                    $"{baseUri}/v2019q2/version/{platform}",
                    null, nameof(GetLatestVersionAsync), teamRegion.RegionCode)
                    .ConfigureAwait(false);

                if (response != null)
                {
                    // Platform is cast between the DTO enum and the model enum by numeric value. A
                    // null response falls through to the null return below.
                    return new AppVersion
                    {
                        ForceUpdate = response.ForceUpdate,
                        LatestVersion = response.LatestVersion,
                        Notes = response.Notes,
                        Platform = (Prirarel.RalriVex.Core.Models.Enums.Platform)response.Platform,
                        RequiresUpdate = response.RequiresUpdate,
                        Version = response.Version
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetLatestVersionAsync Error");
            }
            return null;
        }

        /// <summary>
        /// Mirrors the collection version of AddNordBordTestTypeAsync. It rejects mixed Ids,
        /// deletes sequentially, and stops at the first failure without undoing earlier deletions.
        /// </summary>
        public async Task<bool> DeleteNordBordTestTypeAsync(IEnumerable<TestTypeItem> testTypes, TeamRegion teamRegion)
        {
            if (testTypes == null || !testTypes.Any() || !teamRegion.IsValid)
            {
                Log.Warning("AddNordBordTestTypeAsync: Parameters are empty");
                return false;
            }
            var testTypeId = testTypes.FirstOrDefault().Id;
            if (!testTypes.All(t => t.Id == testTypeId)) return false;

            foreach (var testType in testTypes)
            {
                var success = await DeleteNordBordTestTypeAsync(testType, teamRegion);
                if (!success)
                {
                    Log.Warning($"Unable to complete {nameof(DeleteNordBordTestTypeAsync)} on {testType}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the test-type DTO with PostAsync to the per-Id route .../testtype/{Id}, rather
        /// than to the collection route that the add method uses.
        /// </summary>
        public async Task<bool> DeleteNordBordTestTypeAsync(TestTypeItem testType, TeamRegion teamRegion)
        {
            if (testType == null || !teamRegion.IsValid)
            {
                Log.Warning("DeleteNordBordTestTypeAsync: Parameters are empty");
                return false;
            }
            Log.Debug($"TestType: {testType}");

            var dto = new TestTypeDTO
            {
                Id = testType.Id,
                Language = (Language)testType.Language,
                Name = testType.Name
            };
            Log.Debug($"TestTypeDTO: {dto}");

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
            var response = await apiService.PostAsync(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype/{testType.Id}",
                dto, true, nameof(DeleteNordBordTestTypeAsync), teamRegion.RegionCode).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Reads one force trace back. Unlike the writers, it does not fill in or check the athlete
        /// id; the returned trace carries whatever AthleteId the server sent.
        /// </summary>
        public async Task<NordBordAthleteTestForceTrace> GetForceTraceAsync(TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning("GetForceTraceAsync: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<AthleteTestForceTraceDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/forcetrace",
                cancellationToken, null, nameof(GetForceTraceAsync), teamRegion.RegionCode).ConfigureAwait(false);

            // A null response yields null. An empty trace still produces an object, with an empty
            // Forces array.
            if (response == null) return null;

            var forceTrace = new NordBordAthleteTestForceTrace
            {
                TestId = response.TestId,
                TestTypeId = response.TestTypeId,
                AthleteId = response.AthleteId,
                TestDateUTC = response.TestDateUTC,
                Forces = response.Forces.Select(f => new RawForceData
                {
                    LeftForce = f.LeftForce,
                    RightForce = f.RightForce,
                    Ticks = f.Ticks
                }).ToArray(),
                Device = response.Device,
                Notes = response.Notes
            };

            return forceTrace;
        }

        /// <summary>
        /// Returns null both for an invalid region and for a missing or empty list. A non-null
        /// result therefore always has at least one element.
        /// </summary>
        public async Task<IEnumerable<TestTypeItem>> GetNordBordTestTypesAsync(TeamRegion teamRegion, CancellationToken cancellationToken)
        {
            if (!teamRegion.IsValid)
            {
                Log.Warning("GetNordBordTestTypesAsync: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<IEnumerable<TestTypeDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/testtype",
                cancellationToken, null, nameof(GetNordBordTestTypesAsync), teamRegion.RegionCode).ConfigureAwait(false);

            // Joins each DTO's string form on its own line for the debug log. A null response
            // appends nothing after the header line.
            Log.Debug("Test Type DTOs:" + Environment.NewLine + (response != null ? string.Join(Environment.NewLine, response) : null));
            if (response == null || !response.Any()) return null;


            // This Select is deferred and returned without ToList. New TestTypeItem objects are
            // built each time the caller enumerates the result.
            var testTypes = response.Select(t =>
            {
                return new TestTypeItem
                {
                    Id = t.Id,
                    Name = t.Name,
                    Language = (Models.Enums.Language)t.Language
                };
            });

            return testTypes;
        }

        /// <summary>
        /// Reads the stored baseline and returns it as a ForceSet whose date is in local time.
        /// </summary>
        public async Task<ForceSet> GetTestBaselineAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                Log.Warning("GetTestBaselineAsync: Parameters are empty");
                return null;
            }


            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<AthleteTestBaselineDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/baseline",
                cancellationToken, null, nameof(GetTestBaselineAsync), teamRegion.RegionCode).ConfigureAwait(false);

            // No baseline on the server yields null, not a ForceSet of zeros.
            if (response == null) return null;

            // The date starts as default(DateTimeOffset). If the conversion below throws, the
            // ForceSet is still returned with that default date.
            var date = default(DateTimeOffset);
            try
            {
                // SpecifyKind marks the stored value as UTC without shifting it. The implicit
                // conversion then gives offset zero, and ToLocalTime moves it to the machine's
                // zone. For example, 12:00 UTC on a +02:00 machine becomes 14:00+02:00.
                date = DateTime.SpecifyKind(response.AddedDateUTC, DateTimeKind.Utc);
                date = date.ToLocalTime();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error converting UTC date to Local");
            }

            return new ForceSet(response.LeftForce, response.RightForce, null, date);
        }

        /// <summary>
        /// Reads up to limit past results for an athlete and test type. limit is placed in the
        /// route, with a default of 10.
        /// </summary>
        public async Task<IList<NordBordAthleteTestHistory>> GetTestHistoryAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken, int limit = 10)
        {
            // A limit of zero or less is rejected along with invalid ids, returning null.
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testTypeId == Guid.Empty || limit < 1)
            {
                Log.Warning("GetTestHistoryAsync: Parameters are empty");
                return null;
            }


            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<IEnumerable<AthleteTestHistoryDTO>>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/history/{limit}",
                cancellationToken, null, nameof(GetTestHistoryAsync), teamRegion.RegionCode).ConfigureAwait(false);

            // Null or empty results both yield null, so callers must check for null rather than
            // for an empty list.
            if (response == null || !response.Any()) return null;

            // Only ids, the test date and the two max forces are kept. ToList builds the list
            // before it is returned.
            return response.Select(t =>
            {
                return new NordBordAthleteTestHistory
                {
                    TestId = t.TestId,
                    TestTypeId = t.TestTypeId,
                    TestDateUTC = t.TestDateUTC,
                    LeftMaxForce = t.LeftMaxForce,
                    RightMaxForce = t.RightMaxForce
                };
            }).ToList();
        }

        /// <summary>
        /// Reads the saved knee position. The region and ids go into the route unchecked.
        /// </summary>
        public async Task<NordBordDevicePosition> GetTestPositionAsync(TeamRegion teamRegion, Guid athleteId, Guid testTypeId, CancellationToken cancellationToken)
        {
            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<AthleteTestPositionDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/testtype/{testTypeId}/position",
                cancellationToken, null, nameof(GetTestPositionAsync), teamRegion.RegionCode).ConfigureAwait(false);

            // The type pattern also filters out a null response, which falls through to the null
            // return.
            if (response is AthleteTestPositionDTO dto)
            {
                var position = new NordBordDevicePosition
                {
                    AthleteId = dto.AthleteId,
                    Knee = KneePositionItem.KneePositions.FirstOrDefault(x => x.KneePositionID == dto.KneePosition),
                    TestTypeId = dto.TestTypeId
                };
                return position;
            }

            return null;
        }

        /// <summary>
        /// Reads one test summary and copies every field back into the model. No default Device is
        /// substituted on the way in.
        /// </summary>
        public async Task<NordBordAthleteTestSummary> GetTestSummaryAsync(TeamRegion teamRegion, Guid athleteId, Guid testId, CancellationToken cancellationToken)
        {
            if (!teamRegion.IsValid || athleteId == Guid.Empty || testId == Guid.Empty)
            {
                Log.Warning("GetTestSummaryAsync: Parameters are empty");
                return null;
            }

            var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);

            var response = await apiService.GetAsync<AthleteTestSummaryDTO>(
                $"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}/test/{testId}/summary",
                cancellationToken, null, nameof(GetTestSummaryAsync), teamRegion.RegionCode).ConfigureAwait(false);

            if (response == null) return null;

            var testSummary = new NordBordAthleteTestSummary
            {
                TestId = response.TestId,
                TestTypeId = response.TestTypeId,
                AthleteId = response.AthleteId,
                TestDateUTC = response.TestDateUTC,
                AddedUTC = response.AddedUTC,
                LeftMaxForce = response.LeftMaxForce,
                LeftAvgForce = response.LeftAvgForce,
                LeftTorque = response.LeftTorque,
                LeftImpulse = response.LeftImpulse,
                RightMaxForce = response.RightMaxForce,
                RightAvgForce = response.RightAvgForce,
                RightTorque = response.RightTorque,
                RightImpulse = response.RightImpulse,
                Notes = response.Notes,
                Device = response.Device,
                LeftRepetitions = response.LeftRepetitions,
                RightRepetitions = response.RightRepetitions,
                LeftCalibration = response.LeftCalibration,
                RightCalibration = response.RightCalibration
            };

            return testSummary;
        }

        /// <summary>
        /// Resolves the API base address for a region code. Every public method awaits this before
        /// building its route, so a configuration lookup happens on each call.
        /// </summary>
        private async Task<string> GetBaseUriAsync(string regionCode)
        {
            // The short delay means the rest of the method always resumes asynchronously. With
            // ConfigureAwait(false), that resumption does not return to the caller's
            // synchronization context.
            await Task.Delay(1).ConfigureAwait(false);
            var config = await apiConfigurationService.GetConfigForRegionAsync(regionCode).ConfigureAwait(false);
            // The address is used as-is, with "/v2019q2/..." appended by each caller, so it is
            // expected to have no trailing slash.
            return config.NordbordApiBaseAddress;
        }
    }
}
