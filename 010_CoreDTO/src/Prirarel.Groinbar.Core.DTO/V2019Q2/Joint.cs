namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.Joint: the core casts between the two.
    public enum Joint
    {
        Invalid = -1,
        Hamstring = 1,
        Hip,
        Ankle,
        Knee,
        Shoulder = 5,
        Neck = 7,
        Elbow = 8,
        Dyno = 998,
        Custom = 999,
    }
}
