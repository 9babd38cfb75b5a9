namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.Language: the core casts between the two.
    public enum Language
    {
        English = 1,
        Japanese,
        Spanish,
        French,
        Chinese,
        Korean,
        Deutsche,
        Hindi,
    }
}
