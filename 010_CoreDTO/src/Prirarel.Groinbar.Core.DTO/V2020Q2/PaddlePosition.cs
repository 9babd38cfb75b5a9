namespace Prirarel.Groinbar.Core.DTO.V2020Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.PaddlePosition: the value is its PaddlePositionId.
    public enum PaddlePosition
    {
        NA = 0,
        Flat,
        Narrow,
        Small,
        Medium,
        Large,
        XLarge,
        XXLarge,
    }
}
