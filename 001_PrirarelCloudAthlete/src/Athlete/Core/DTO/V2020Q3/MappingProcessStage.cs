/*
 * Stages of a mapping process with values rising from 0 to 100, so numeric comparison follows
 * stage order.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3
{
    public enum MappingProcessStage
    {
        NotStarted = 0,
        Starting = 5,
        Renaming = 10,
        Deleting = 20,
        Merging = 30,
        SyncGroups = 40,
        DownloadFromForceDecks = 50,
        UploadToForceDecks = 60,
        UnlockForceDecks = 70,
        EnableHubSync = 80,
        UnlockHub = 90,
        Complete = 100
    }
}
