namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.Laterality: the core casts between the two.
    public enum Laterality
    {
        Invalid = -1,
        Bilateral = 0,
        UnilateralAlternating = 1,
        Left = 2,
        Right = 3,
        NA = 4,
    }
}
