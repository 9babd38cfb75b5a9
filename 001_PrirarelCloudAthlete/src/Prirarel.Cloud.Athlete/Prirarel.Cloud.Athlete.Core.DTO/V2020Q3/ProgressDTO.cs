/*
 * Reports the progress of a mapping process as a status, a stage, a percentage and a description.
 * The parameterless constructor leaves PercentDone at 0 and Description null, and the percentage
 * is stored as given with no range check.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class ProgressDTO
{
    public ProgressDTO()
    {
        
    }
    
    public ProgressDTO(MappingProcessStatus status, int percentDone, MappingProcessStage stage, string description)
    {
        Status = status;
        PercentDone = percentDone;
        Stage = stage;
        Description = description;
    }

    public MappingProcessStatus Status { get; set; }

    public int PercentDone { get; set; }
    
    public MappingProcessStage Stage { get; set; }

    public string Description { get; set; }
}
