/*
 * Clamps sport values. Anything above 52 becomes Sport.Unknown in the enum overload and 999 in the
 * int overload. Values of 52 and below, including negatives, pass through unchanged, so 52 stays
 * 52 and 53 becomes 999.
 */
using System;
using Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3.Mapper;
public static class SportEnumMapper
{
    /// <summary>
    /// out of Array Bound
    /// </summary>
    public static Sport SportMapper(this Sport inputSport)
    {
        if ((int)inputSport <= 52)
            return inputSport;
        return Sport.Unknown;
    }
    public static int SportMapper(this int inputSport)
    {
        if ((int)inputSport <= 52)
            return inputSport;
        return 999;
    }
}
