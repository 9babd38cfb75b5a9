namespace Prirarel.Groinbar.Core.DTO.V2020Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.FootPositionWithImage: the value is its FootPositionId.
    public enum FootPosition
    {
        NA = 0,
        Circle,
        Crescent,
        Triangle,
        Square,
        Bar,
        Diamond,
        Cross,
        Star,
    }
}
