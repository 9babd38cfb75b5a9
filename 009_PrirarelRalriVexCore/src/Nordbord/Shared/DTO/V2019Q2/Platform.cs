namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.Platform: the core casts between the two.
    public enum Platform
    {
        Windows = 1,
        IOS,
        MacOS,
        Android,
    }
}
