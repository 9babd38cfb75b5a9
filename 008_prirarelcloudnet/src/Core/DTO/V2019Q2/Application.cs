/*
 * Enumerates applications; numbering starts at 1, so TeleHab is 2 and TeleHabClient 3.
 */
namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2
{
    public enum Application
    {
        PRIRARELCloud = 1,
        TeleHab,
        TeleHabClient
    }
}
