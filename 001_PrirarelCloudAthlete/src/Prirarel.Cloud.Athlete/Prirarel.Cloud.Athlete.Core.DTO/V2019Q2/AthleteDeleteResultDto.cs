/*
 * Reports the outcome of deleting an athlete as a result-type value plus free text, both set
 * through its only constructor.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;


public class AthleteDeleteResultDto
{
    public AthleteDeleteResultType AthleteDeleteResultType { get; set; }
    public string Description { get; set; }

    public AthleteDeleteResultDto(AthleteDeleteResultType athleteDeleteResultType, string description)
    {
        AthleteDeleteResultType = athleteDeleteResultType;
        Description = description;
    }
}
