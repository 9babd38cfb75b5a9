namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

using V2019Q2;

/// <summary>
/// Athlete DTO with Measurements
/// </summary>
public class AthleteWithMeasurementsDTO
{
    /// <summary>
    /// <see cref="AthleteDTO"/>
    /// </summary>
    public AthleteDTO? AthleteDto { get; set; }

    /// <summary>
    /// <see cref="AthleteMeasurementDto"/>
    /// </summary>
    public AthleteMeasurementDto? AthleteMeasurementDto { get; set; }
}
