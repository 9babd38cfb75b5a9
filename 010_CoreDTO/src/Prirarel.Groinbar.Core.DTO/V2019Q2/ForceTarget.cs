namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.ForceTarget: the core casts between the two.
    public enum ForceTarget
    {
        Manual = 1,
        Max,
        Average,
    }
}
