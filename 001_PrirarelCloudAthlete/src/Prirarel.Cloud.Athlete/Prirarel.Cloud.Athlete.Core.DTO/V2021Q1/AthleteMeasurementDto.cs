namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

public class AthleteMeasurementDto
{
    /// <summary>
    /// Measurement in Torso(inches)
    /// </summary>
    public decimal Torso { get; set; }

    /// <summary>
    /// Measurement in UpperArmRight(inches)
    /// </summary>
    public decimal UpperArmRight { get; set; }

    /// <summary>
    /// Measurement in UpperArmLeft(inches)
    /// </summary>
    public decimal UpperArmLeft { get; set; }

    /// <summary>
    /// Measurement in ForearmRight(inches)
    /// </summary>
    public decimal ForearmRight { get; set; }

    /// <summary>
    /// Measurement in ForearmLeft(inches)
    /// </summary>
    public decimal ForearmLeft { get; set; }

    /// <summary>
    /// Measurement in HandRight(inches)
    /// </summary>
    public decimal HandRight { get; set; }

    /// <summary>
    /// Measurement in HandLeft(inches)
    /// </summary>
    public decimal HandLeft { get; set; }

    /// <summary>
    /// Measurement in ThighRight(inches)
    /// </summary>
    public decimal ThighRight { get; set; }

    /// <summary>
    /// Measurement in ThighLeft(inches)
    /// </summary>
    public decimal ThighLeft { get; set; }

    /// <summary>
    /// Measurement in LowerLegRight(inches)
    /// </summary>
    public decimal LowerLegRight { get; set; }

    /// <summary>
    /// Measurement in LowerLegLeft(inches)
    /// </summary>
    public decimal LowerLegLeft { get; set; }

    /// <summary>
    /// Measurement in FootRight(inches)
    /// </summary>
    public decimal FootRight { get; set; }

    /// <summary>
    /// Measurement in FootLeft(inches)
    /// </summary>
    public decimal FootLeft { get; set; }
}
