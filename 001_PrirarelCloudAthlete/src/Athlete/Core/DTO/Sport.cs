namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2
{
    /// <summary>
    /// This is a Prirarel master data structure
    /// </summary>
    public enum Sport
    {
        /// <summary>
        /// American football
        /// </summary>
        AmericanFootball = 1,

        /// <summary>
        /// Australian rules football
        /// </summary>
        AustralianRulesFootball,

        /// <summary>
        /// Badminton
        /// </summary>
        Badminton,

        /// <summary>
        /// Baseball
        /// </summary>
        Baseball,

        /// <summary>
        /// Basketball
        /// </summary>
        Basketball,

        /// <summary>
        /// Beach volleyball
        /// </summary>
        BeachVolleyball,

        /// <summary>
        /// Bowling
        /// </summary>
        Bowling,

        /// <summary>
        /// Boxing
        /// </summary>
        Boxing,

        /// <summary>
        /// Climbing
        /// </summary>
        Climbing,

        /// <summary>
        /// Sports Science test clinic
        /// </summary>
        Clinic,

        /// <summary>
        /// Cricket
        /// </summary>
        Cricket,

        /// <summary>
        /// Cycling
        /// </summary>
        Cycling,

        /// <summary>
        /// Dance sport
        /// </summary>
        Dance,

        /// <summary>
        /// Diving
        /// </summary>
        Diving,

        /// <summary>
        /// Field hockey
        /// </summary>
        FieldHockey,

        /// <summary>
        /// Football (Soccer)
        /// </summary>
        FootballSoccer,

        /// <summary>
        /// Gaelic football
        /// </summary>
        GaelicFootball,

        /// <summary>
        /// Golf
        /// </summary>
        Golf,

        /// <summary>
        /// Gymnastics
        /// </summary>
        Gymnastics,

        /// <summary>
        /// Handball
        /// </summary>
        Handball,

        /// <summary>
        /// Horse racing
        /// </summary>
        HorseRacing,

        /// <summary>
        /// Ice hockey
        /// </summary>
        IceHockey,

        /// <summary>
        /// Lacrosse
        /// </summary>
        Lacrosse,

        /// <summary>
        /// Martial Arts
        /// </summary>
        MartialArts,

        /// <summary>
        /// Motor racing
        /// </summary>
        MotorRacing,

        /// <summary>
        /// Mountain biking
        /// </summary>
        MountainBiking,

        /// <summary>
        /// Multi sports
        /// </summary>
        MultiSports,

        /// <summary>
        /// Netball
        /// </summary>
        Netball,

        /// <summary>
        /// Recreational
        /// </summary>
        Recreational,

        /// <summary>
        /// Research
        /// </summary>
        Research,

        /// <summary>
        /// Rowing
        /// </summary>
        Rowing,

        /// <summary>
        /// Rugby League
        /// </summary>
        RugbyLeague,

        /// <summary>
        /// Rugby Union
        /// </summary>
        RugbyUnion,

        /// <summary>
        /// Sailing
        /// </summary>
        Sailing,

        /// <summary>
        /// Skateboarding
        /// </summary>
        Skateboarding,

        /// <summary>
        /// Skating
        /// </summary>
        Skating,

        /// <summary>
        /// Skiing
        /// </summary>
        Skiing,

        /// <summary>
        /// Softball
        /// </summary>
        Softball,

        /// <summary>
        /// Sumo
        /// </summary>
        Sumo,

        /// <summary>
        /// Surfing
        /// </summary>
        Surfing,

        /// <summary>
        /// Swimming
        /// </summary>
        Swimming,

        /// <summary>
        /// Table tennis
        /// </summary>
        TableTennis,

        /// <summary>
        /// Tennis
        /// </summary>
        Tennis,

        /// <summary>
        /// Track and field
        /// </summary>
        TrackField,

        /// <summary>
        /// Triathlon
        /// </summary>
        Triathlon,

        /// <summary>
        /// University
        /// </summary>
        University,

        /// <summary>
        /// Volleyball
        /// </summary>
        Volleyball,

        /// <summary>
        /// Weight lifting
        /// </summary>
        Weightlifting,

        /// <summary>
        /// Wrestling
        /// </summary>
        Wrestling,

        /// <summary>
        /// Other
        /// </summary>
        Other,

        /// <summary>
        /// Hurling
        /// </summary>
        Hurling,

        /// <summary>
        /// Fencing
        /// </summary>
        Fencing,

        /// <summary>
        /// Athletics
        /// </summary>
        Athletics = 73,

        /// <summary>
        /// Marathon
        /// </summary>
        Marathon = 74,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 999
    }
}
