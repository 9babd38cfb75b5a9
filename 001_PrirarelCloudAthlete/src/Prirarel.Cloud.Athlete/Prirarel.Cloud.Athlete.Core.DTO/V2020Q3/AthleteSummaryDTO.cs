/*
 * Lightweight athlete view with names, email, an optional TeleHab patient link and audit fields,
 * used as the member type inside GroupDto.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class AthleteSummaryDTO
{
    public Guid Id { get; set; }

    public string GivenName { get; set; }

    public string FamilyName { get; set; }

    public string Email { get; set; }

    public Guid? TeleHabPatientId { get; set; }

    public DateTime? AddedDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public string AddedBy { get; set; }

    public string UpdatedBy { get; set; }
}
