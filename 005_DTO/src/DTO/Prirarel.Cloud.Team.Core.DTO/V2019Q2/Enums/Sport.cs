/*
 * Sports and organisation types, numbered 1 to 72 without gaps, plus Unknown at 999. Multi-word
 * members carry a Description with spaced text. SportHelper.ToSport maps text back to a value, but
 * only for members 1 to 52, and its accepted spellings differ from some of the Description texts
 * here.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2
{
    /// <summary>
    /// No member is zero. default(Sport) is therefore 0, not Unknown, and Enum.IsDefined rejects
    /// it.
    /// </summary>
    public enum Sport
    {
        [Description("American Football")]
        AmericanFootball = 1,
        [Description("Australian Rules Football")]
        AustralianRulesFootball = 2,
        Badminton = 3,
        Baseball = 4,
        Basketball = 5,
        [Description("Beach Volleyball")]
        BeachVolleyball = 6,
        Bowling = 7,
        Boxing = 8,
        Climbing = 9,
        Clinic = 10,
        Cricket = 11,
        Cycling = 12,
        Dance = 13,
        Diving = 14,
        [Description("Field Hockey")]
        FieldHockey = 15,
        /// <summary>
        /// ToSport does not accept this Description text. It matches only "Football/Soccer".
        /// </summary>
        [Description("Football Soccer")]
        FootballSoccer = 16,
        [Description("Gaelic Football")]
        GaelicFootball = 17,
        Golf = 18,
        Gymnastics = 19,
        Handball = 20,
        [Description("Horse Racing")]
        HorseRacing = 21,
        [Description("Ice Hockey")]
        IceHockey = 22,
        Lacrosse = 23,
        [Description("Martial Arts")]
        MartialArts = 24,
        [Description("Motor Racing")]
        MotorRacing = 25,
        [Description("Mountain Biking")]
        MountainBiking = 26,
        /// <summary>
        /// ToSport expects "Multi-sports", so passing this Description text back in yields Unknown.
        /// </summary>
        [Description("Multi Sports")]
        MultiSports = 27,
        Netball = 28,
        Recreational = 29,
        Research = 30,
        Rowing = 31,
        [Description("Rugby League")]
        RugbyLeague = 32,
        [Description("Rugby Union")]
        RugbyUnion = 33,
        Sailing = 34,
        Skateboarding = 35,
        Skating = 36,
        Skiing = 37,
        Softball = 38,
        Sumo = 39,
        Surfing = 40,
        Swimming = 41,
        [Description("Table Tennis")]
        TableTennis = 42,
        Tennis = 43,
        /// <summary>
        /// ToSport matches "Track &amp; Field", not this text.
        /// </summary>
        [Description("Track Field")]
        TrackField = 44,
        Triathlon = 45,
        University = 46,
        Volleyball = 47,
        Weightlifting = 48,
        Wrestling = 49,
        Other = 50,
        Hurling = 51,
        Fencing = 52,
        /// <summary>
        /// Members from here through PersonalTraining 72 have no case in ToSport. Converting their
        /// names or Description texts back gives Unknown.
        /// </summary>
        Aerospace = 53,
        [Description("Allied Health")]
        AlliedHealth = 54,
        Circus = 55,
        [Description("Corporate Wellness Program")]
        CorporateWellnessProgram = 56,
        [Description("Cross Fit")]
        CrossFit = 57,
        [Description("Demo Health")]
        DemoHealth = 58,
        [Description("Demo Sport")]
        DemoSport = 59,
        [Description("First Responders")]
        FirstResponders = 60,
        [Description("Governing Body")]
        GoverningBody = 61,
        Gym = 62,
        Hospital = 63,
        Individual = 64,
        Military = 65,
        MMA = 66,
        [Description("Multi Athlete")]
        MultiAthlete = 67,
        [Description("Multi Sport College")]
        MultiSportCollege = 68,
        [Description("Multi Sport Institute")]
        MultiSportInstitute = 69,
        [Description("Occupational Therapy")]
        OccupationalTherapy = 70,
        Orthopaedic = 71,
        [Description("Personal Training")]
        PersonalTraining = 72,
        /// <summary>
        /// ToSport returns this for any unmatched, null or blank text. It is 999, whereas Country's
        /// Unknown is 9999.
        /// </summary>
        Unknown = 999
    }
}
