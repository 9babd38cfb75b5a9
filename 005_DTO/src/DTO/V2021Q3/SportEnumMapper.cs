namespace Prirarel.Cloud.Team.Core.DTO.V2021Q3
{
    using Prirarel.Cloud.Team.Core.DTO.V2019Q2;

    public static class SportEnumMapper
    {
        // With V2020 we use the same Sport enum as in V2019 and there were no extra values added after that
        public static Sport MapToV2019Q2Sport(this Sport inputSport)
        {
            const int lastPublicV2020SportEnumValue = 52;

            return (int)inputSport <= lastPublicV2020SportEnumValue ? inputSport : Sport.Unknown;
        }

        // With V2020 we use the same Sport enum as in V2019 and there were no extra values added after that
        public static int MapToV2019Q2SportAsInt(this int inputSport)
        {
            const int lastPublicV2020SportEnumValue = 52;

            return inputSport <= lastPublicV2020SportEnumValue ? inputSport : 999;
        }
    }
}
