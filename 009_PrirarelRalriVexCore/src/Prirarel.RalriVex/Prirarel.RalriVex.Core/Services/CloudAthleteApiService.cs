/*
 * Converts the app's athlete and group models to and from the cloud service's DTOs, and exchanges
 * them over HTTP through an injected API service. Every public method first checks its arguments
 * and the TeamRegion. When a check fails, it logs a warning and returns false or null. Otherwise
 * it resolves the region's athletes base address through GetBaseUriAsync and builds a route under
 * /v2019q2/team/{TeamId}. Writes return the API service's boolean result, and reads turn the
 * returned DTOs back into models. Sex values cross between the two enum types by member name,
 * while Sport is cast by numeric value.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;
using Prirarel.Cloud.Core.Models;
using Prirarel.RalriVex.Core.Models;


namespace Prirarel.RalriVex.Core.Services
{
	public class CloudAthleteApiService : ICloudAthleteApiService
	{
		/// <summary>
		/// Stores the two dependencies that every call goes through: one sends requests, the other
		/// supplies per-region addresses.
		/// </summary>
		public CloudAthleteApiService(IApiService apiService, IApiConfigurationService apiConfigurationService)
		{
			this.apiService = apiService;
			this.apiConfigurationService = apiConfigurationService;
		}

		public async Task<bool> AddAthleteAsync(AthleteDetail athlete, TeamRegion teamRegion)
		{
			// Invalid input is rejected before any configuration lookup or network call, and is
			// reported by the return value rather than an exception.
			if ((athlete == null) || !teamRegion.IsValid)
			{
				Log.Warning("AddAthleteAsync: Parameters are invalid");
				return false;
			}

			// Birth dates before year 1900 are sent as null. One such date is the
			// DateTime.MinValue that the read methods use for a missing date, so a missing date
			// stays missing after a read-then-write round trip. Weight and height go from decimal
			// to double. Sport is cast by its underlying number, so the two Sport enums must keep
			// matching values.
			var athleteDTO = new AthleteDTO()
			{
				Id = athlete.Id,
				FamilyName = athlete.FamilyName,
				GivenName = athlete.GivenName,
				Sex = ToSexDTO(athlete.Sex),
				DateOfBirth = (athlete.BirthDate.Year < 1900) ? (DateTime?)null : athlete.BirthDate,
				WeightInKG = (double)athlete.Weight,
				HeightInCM = (double)athlete.Height,
				Sport = (Sport)athlete.Sport,
				SportSpecificPosition = athlete.SportSpecificPosition,
				AthleteGroups = athlete.AthleteGroups.ToArray()
			};

			// The base address is looked up per call from the region code, so teams in different
			// regions are sent to different base addresses.
			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			return await this.apiService.PostAsync(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athlete.Id}",
				athleteDTO,
				true,
				nameof(AddAthleteAsync), teamRegion.RegionCode).ConfigureAwait(false);
		}

		public async Task<bool> AddAthleteGroupAsync(AthleteGroupItem group, TeamRegion teamRegion)
		{
			if ((group == null) || !teamRegion.IsValid)
			{
				Log.Warning("AddAthleteGroupAsync: Parameters are invalid");
				return false;
			}

			AthleteGroupDTO athleteGroupDTO = new AthleteGroupDTO()
			{
				Id = group.Id,
				Name = group.Name
			};

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			return await this.apiService.PostAsync(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/group/{group.Id}",
				athleteGroupDTO,
				true,
				nameof(AddAthleteGroupAsync), teamRegion.RegionCode).ConfigureAwait(false);
		}

		public async Task<AthleteDetail> GetAthleteAsync(Guid athleteId, TeamRegion teamRegion)
		{
			if ((athleteId == Guid.Empty) || !teamRegion.IsValid)
			{
				Log.Warning("GetAthleteAsync: Parameters are invalid");
				return null;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			AthleteDTO athleteDTO = await apiService.GetAsync<AthleteDTO>(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}",
				null,
				nameof(GetAthleteAsync), teamRegion.RegionCode).ConfigureAwait(false);

			// A null DTO gives null, which is the same result as invalid arguments, so callers
			// cannot tell the two cases apart by the return value.
			if (athleteDTO != null)
			{
				// A null DateOfBirth becomes DateTime.MinValue, which AddAthleteAsync turns back
				// into null because year 1 is below 1900. TeamId comes from the request, not from
				// the DTO.
				return new AthleteDetail(
					athleteDTO.Id,
					athleteDTO.GivenName,
					athleteDTO.FamilyName,
					athleteDTO.AthleteGroups,
					teamRegion.TeamId,
					athleteDTO.DateOfBirth.HasValue ? athleteDTO.DateOfBirth.Value : DateTime.MinValue,
					ToSexModel(athleteDTO.Sex),
					(decimal)athleteDTO.HeightInCM,
					(decimal)athleteDTO.WeightInKG,
					athleteDTO.SportSpecificPosition,
					(Models.Enums.Sport)athleteDTO.Sport,
					athleteDTO.FullName);
			}
			return null;
		}

		public async Task<IEnumerable<AthleteGroupItem>> GetAthleteGroupsAsync(TeamRegion teamRegion, ApiResponse apiResponse = null)
		{
			if (!teamRegion.IsValid)
			{
				Log.Warning("GetAthleteGroupsAsync: Parameters are invalid");
				return null;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			// The caller's optional apiResponse is passed through to the API service.
			// GetAthleteAsync and GetAthletesBasedOnGroupAsync pass null instead.
			List<AthleteGroupDTO> athleteGroupsDTO = await apiService.GetAsync<List<AthleteGroupDTO>>(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/groups", apiResponse,
				nameof(GetAthleteGroupsAsync), teamRegion.RegionCode).ConfigureAwait(false);

			// A null result and an empty list both produce null, so an empty team and a failed
			// request look the same to the caller.
			if ((athleteGroupsDTO != null) && (athleteGroupsDTO.Any()))
			{
				// Select is deferred: the mapping runs only when the caller enumerates the result,
				// and runs again on each enumeration, creating new items every time.
				return athleteGroupsDTO.Select(r => new AthleteGroupItem { Id = r.Id, Name = r.Name });
			}

			return null;
		}

		public async Task<IEnumerable<AthleteItem>> GetAthletesAsync(TeamRegion teamRegion, ApiResponse apiResponse = null)
		{
			if (!teamRegion.IsValid)
			{
				Log.Warning("GetAthletesAsync: Parameters are invalid");
				return null;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			List<AthleteItemDTO> athletesDTO = await apiService.GetAsync<List<AthleteItemDTO>>(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athletes", apiResponse,
				nameof(GetAthletesAsync), teamRegion.RegionCode).ConfigureAwait(false);

			if ((athletesDTO != null) && (athletesDTO.Any()))
			{
				// Maps to the lighter AthleteItem, which takes id, names, groups and Name.
				// GetAthletesDetailedAsync returns the full records from a separate route.
				return athletesDTO.Select(x =>
					new AthleteItem(
						x.Id,
						x.GivenName,
						x.FamilyName,
						x.AthleteGroups,
						x.Name)
				);
			}

			return null;
		}

		public async Task<IEnumerable<AthleteDetail>> GetAthletesDetailedAsync(TeamRegion teamRegion, ApiResponse apiResponse = null)
		{
			if (!teamRegion.IsValid)
			{
				Log.Warning("GetAthletesDetailedAsync: Parameters are invalid");
				return null;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			List<AthleteDTO> athletesDTO = await apiService.GetAsync<List<AthleteDTO>>(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athletes/detailed", apiResponse,
				nameof(GetAthletesDetailedAsync), teamRegion.RegionCode).ConfigureAwait(false);

			if ((athletesDTO != null) && (athletesDTO.Any()))
			{
				// Uses the same field mapping as GetAthleteAsync, including the MinValue
				// substitute for a missing birth date and the numeric Sport cast.
				return athletesDTO.Select(x =>
					new AthleteDetail(
						x.Id,
						x.GivenName,
						x.FamilyName,
						x.AthleteGroups,
						teamRegion.TeamId,
						x.DateOfBirth.HasValue ? x.DateOfBirth.Value : DateTime.MinValue,
						ToSexModel(x.Sex),
						(decimal)x.HeightInCM,
						(decimal)x.WeightInKG,
						x.SportSpecificPosition,
						(Models.Enums.Sport)x.Sport,
						x.FullName)
				);
			}

			return null;
		}

		public async Task<IEnumerable<AthleteItem>> GetAthletesBasedOnGroupAsync(AthleteGroupItem group, TeamRegion teamRegion)
		{
			if ((group == null) || !teamRegion.IsValid)
			{
				Log.Warning("GetAthletesBasedOnGroupAsync: Parameters are invalid");
				return null;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			// Only the group's Id goes into the route; its Name plays no part in this request.
			List<AthleteItemDTO> athletesDTO = await apiService.GetAsync<List<AthleteItemDTO>>(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/group/{group.Id}/athletes", null,
				nameof(GetAthletesBasedOnGroupAsync), teamRegion.RegionCode).ConfigureAwait(false);

			if ((athletesDTO != null) && (athletesDTO.Any()))
			{
				return athletesDTO.Select(r => new AthleteItem(
					r.Id,
					r.GivenName,
					r.FamilyName,
					r.AthleteGroups,
					r.Name)
				);
			}

			return null;
		}

		public async Task<bool> RemoveAthleteAsync(Guid athleteId, TeamRegion teamRegion)
		{
			if ((athleteId == Guid.Empty) || !teamRegion.IsValid)
			{
				Log.Warning("RemoveAthleteAsync: Parameters are invalid");
				return false;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			// Uses the same athlete route as AddAthleteAsync and GetAthleteAsync, differing only
			// in the HTTP method.
			return await this.apiService.DeleteAsync(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/athlete/{athleteId}",
				true,
				nameof(RemoveAthleteAsync), teamRegion.RegionCode).ConfigureAwait(false);
		}

		public async Task<bool> RemoveAthleteGroupAsync(Guid athleteGroupId, TeamRegion teamRegion)
		{
			if ((athleteGroupId == Guid.Empty) || !teamRegion.IsValid)
			{
				Log.Warning("RemoveAthleteGroupAsync: Parameters are invalid");
				return false;
			}

			var baseUri = await GetBaseUriAsync(teamRegion.RegionCode).ConfigureAwait(false);
			return await this.apiService.DeleteAsync(
				$"{baseUri}/v2019q2/team/{teamRegion.TeamId}/group/{athleteGroupId}",
				true,
				nameof(RemoveAthleteGroupAsync), teamRegion.RegionCode).ConfigureAwait(false);
		}

		#region Helper Methods
		/// <summary>
		/// Converts by name rather than by number: the model value's name is parsed
		/// case-insensitively into the DTO enum. Renaming a member in either enum therefore breaks
		/// the mapping, even if the numeric values still line up.
		/// </summary>
		private static Sex ToSexDTO(Models.Enums.Sex sex)
		{
			Sex sexDTO = Sex.Unknown;
			Enum.TryParse<Sex>(sex.ToString(), true, out sexDTO);

			return sexDTO;
		}

		/// <summary>
		/// The inverse of ToSexDTO, used by both read paths that build AthleteDetail.
		/// </summary>
		private static Models.Enums.Sex ToSexModel(Sex sexDTO)
		{
			Models.Enums.Sex sex = Models.Enums.Sex.Unknown;
			Enum.TryParse<Models.Enums.Sex>(sexDTO.ToString(), true, out sex);

			return sex;
		}

		/// <summary>
		/// Fetches the region's configuration on every call, since this class keeps no cache. Its
		/// AthletesApiBaseAddress is the prefix for every route built here.
		/// </summary>
		private async Task<string> GetBaseUriAsync(string regionCode)
		{
			await Task.Delay(1).ConfigureAwait(false);
			return (await this.apiConfigurationService.GetConfigForRegionAsync(regionCode).ConfigureAwait(false)).AthletesApiBaseAddress;
		}
		#endregion

		/// <summary>
		/// Both are assigned once, in the constructor, and never changed.
		/// </summary>
		readonly IApiService apiService;
		readonly IApiConfigurationService apiConfigurationService;
	}
}
