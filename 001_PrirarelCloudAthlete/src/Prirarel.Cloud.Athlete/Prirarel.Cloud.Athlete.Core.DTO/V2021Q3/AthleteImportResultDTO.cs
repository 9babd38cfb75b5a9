namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;

using System;

/// <summary>
/// An individual result of a bulk athlete import.
///
/// Typically this will be one per CSV row, therefore
/// one per athlete.
/// </summary>
public class AthleteImportResultDTO
{
    /// <summary>
    /// The athlete given in the csv row as input.
    ///
    /// In some cases both forcedecks _and_ hub.
    /// </summary>
    public AthleteDTO? OriginalInput { get; set; }

    public Guid? AthleteId { get; set; }

    public Guid? TeleHabPatientId { get; set; }

    /// <summary>
    /// The friendly error message that will be returned to the user
    /// </summary>
    public string? ErrorMessage { get; set; }
}
