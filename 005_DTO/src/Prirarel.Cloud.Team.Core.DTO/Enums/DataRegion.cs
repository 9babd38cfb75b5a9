/*
 * Three data regions numbered from 0, so an unset value defaults to AustraliaEast.
 */
namespace Prirarel.Cloud.Team.Core.DTO.Enums
{
    public enum DataRegion
    {
        AustraliaEast = 0,
        EuropeWest = 1,
        UnitedStatesEast = 2
    }
}
