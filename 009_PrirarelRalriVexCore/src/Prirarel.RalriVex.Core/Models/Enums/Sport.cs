/*
 * Sports as enum members numbered by declaration order from AmericanFootball at 1, with a
 * Description only where the display name needs spaces. Because the numbering is implicit, each
 * member's position, not its name, fixes its stored value, and 0 matches no member.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Sport
    {
        [Description("American Football")]
        AmericanFootball = 1,
        [Description("Australian Rules Football")]
        AustralianRulesFootball,
        Badminton,
        Baseball,
        Basketball,
        [Description("Beach Volleyball")]
        BeachVolleyball,
        Bowling,
        Boxing,
        Climbing,
        Clinic,
        Cricket,
        Cycling,
        Dance,
        Diving,
        [Description("Field Hockey")]
        FieldHockey,
        [Description("Football Soccer")]
        FootballSoccer,
        [Description("Gaelic Football")]
        GaelicFootball,
        Golf,
        Gymnastics,
        Handball,
        [Description("Horse Racing")]
        HorseRacing,
        [Description("Ice Hockey")]
        IceHockey,
        Lacrosse,
        [Description("Martial Arts")]
        MartialArts,
        [Description("Motor Racing")]
        MotorRacing,
        [Description("Mountain Biking")]
        MountainBiking,
        [Description("Multi Sports")]
        MultiSports,
        Netball,
        Recreational,
        Research,
        Rowing,
        [Description("Rugby League")]
        RugbyLeague,
        [Description("Rugby Union")]
        RugbyUnion,
        Sailing,
        Skateboarding,
        Skating,
        Skiing,
        Softball,
        Sumo,
        Surfing,
        Swimming,
        [Description("Table Tennis")]
        TableTennis,
        Tennis,
        [Description("Track Field")]
        TrackField,
        Triathlon,
        University,
        Volleyball,
        Weightlifting,
        Wrestling,
        /// <summary>
        /// Other is 50, with 49 members before it counting from 1; Hurling (51) and Fencing (52)
        /// come after it, outside alphabetical order, so every earlier value stays the same.
        /// </summary>
        Other,
        Hurling,
        Fencing,
        /// <summary>
        /// Unknown is fixed at 999, well above the implicit range.
        /// </summary>
        Unknown = 999
    }
}
