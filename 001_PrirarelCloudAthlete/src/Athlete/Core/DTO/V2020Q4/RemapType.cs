namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q4
{
    /// <summary>
    /// The ways we can remap Id's
    /// </summary>
    public enum RemapType
    {
        Swap = 1,
        Detach, 
        RemapForceDecks, 
        RemapHub
    }
}
