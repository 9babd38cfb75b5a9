/*
 * Provides a fixed catalogue of sport entries, each pairing a Sport enum value with a display name
 * and a description, plus a lookup from enum value to entry. Each entry is built once by a static
 * initializer and exposed through a get-only static property. AvailableSportItems then gathers
 * those same instances, keyed by their Sport value, and GetSportItem reads from that dictionary.
 * Static initializers run in textual order, so the dictionary has to stay declared after every
 * entry it references. Name, Description and Sport have public setters, so a change made through
 * one reference to a shared entry is seen by every later lookup.
 */
using System.Collections.Generic;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// Equals is not overridden, so two entries are equal only when they are the same object.
    /// Comparisons against a static property such as SportItem.Golf therefore succeed only with
    /// that shared instance, which is also what GetSportItem returns.
    /// </summary>
    public class SportItem
    {
        /// <summary>
        /// This value keys the entry in AvailableSportItems, but changing it on a shared instance
        /// does not move the entry, because the dictionary keys were fixed when the dictionary was
        /// built. Id has no setter and returns this value's underlying integer each time it is
        /// read, so setting Sport changes Id as well.
        /// </summary>
        public Sport Sport { get; set; }

        /// <summary>
        /// This property is just syntatic sugar around the sport property to be used with Unity.
        /// 
        /// As Unity does not support complex types such a enum. To register a dependency against
        /// both the Sport and SportItem classes a constructor parameter typed with Sport will throw
        /// a name conflict error.
        /// 
        /// e.g.
        ///     Container.RegisterType<SportItem>(
        ///         new InjectionConstructor(
        ///         new ResolvedParameter(Sport.AmericanFootball))
        ///     );
        ///     
        /// This doesn't work without a custom Unity extension being created to correctly handle
        /// the enum registration. Instead, this Unity handles the conversion from this integer
        /// to the appropriate Sport enum.
        /// </summary>
        public int Id => (int) Sport;
        /// <summary>
        /// ToString returns this text. Each catalogue entry sets it to a string literal, and an
        /// instance made with the parameterless constructor keeps it null until it is assigned.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Neither ToString nor the lookup reads this property; the class only stores it for
        /// callers. Nothing keeps it in step with Name.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Uses the dictionary indexer, so it returns the shared instance for the key and throws
        /// KeyNotFoundException when the value has no entry, for example an integer cast to Sport
        /// that matches no listed member. It does not fall back to Unknown; that entry is returned
        /// only for Sport.Unknown itself. The dictionary is public and mutable, so entries other
        /// code adds or removes change what this returns.
        /// </summary>
        public static SportItem GetSportItem(Sport sport)
        {
            // Touching any static member runs the whole static initializer first. A duplicate key
            // added to the dictionary initializer would make Add throw ArgumentException, and that
            // would surface here wrapped in a TypeInitializationException rather than at the
            // offending entry.
            return AvailableSportItems[sport];
        }

        public override string ToString()
        {
            // An entry built with the parameterless constructor and no Name renders as null, which
            // list controls that display items by string will show as blank.
            return Name;
        }

        /// <summary>
        /// Each catalogue entry is a get-only static property initialized once, so every read
        /// returns the same object and callers can compare against it by reference.
        /// </summary>
        public static SportItem AmericanFootball { get; } = new SportItem
        {
            Sport = Sport.AmericanFootball,
            Name = "American Football",
            Description = "American Football"
        };

        public static SportItem AustralianRulesFootball { get; } = new SportItem
        {
            Sport = Sport.AustralianRulesFootball,
            Name = "Australian Rules Football",
            Description = "Australian Rules Football"
        };

        public static SportItem Badminton { get; } = new SportItem
        {
            Sport = Sport.Badminton,
            Name = "Badminton",
            Description = "Badminton"
        };

        public static SportItem Baseball { get; } = new SportItem
        {
            Sport = Sport.Baseball,
            Name = "Baseball",
            Description = "Baseball"
        };

        public static SportItem Basketball { get; } = new SportItem
        {
            Sport = Sport.Basketball,
            Name = "Basketball",
            Description = "Basektball"
        };

        public static SportItem BeachVolleyball { get; } = new SportItem
        {
            Sport = Sport.BeachVolleyball,
            Name = "Beach Volleyball",
            Description = "Beach Volleyball"
        };

        public static SportItem Bowling { get; } = new SportItem
        {
            Sport = Sport.Bowling,
            Name = "Bowling",
            Description = "Bowling"
        };

        public static SportItem Boxing { get; } = new SportItem
        {
            Sport = Sport.Boxing,
            Name = "Boxing",
            Description = "Boxing"
        };

        public static SportItem Climbing { get; } = new SportItem
        {
            Sport = Sport.Climbing,
            Name = "Climbing",
            Description = "Climbing"
        };

        /// <summary>
        /// The catalogue is not limited to individual sports. Clinic, Research, University,
        /// Recreational, MultiSports and Other are handled exactly like sports by the lookup and by
        /// ToString.
        /// </summary>
        public static SportItem Clinic { get; } = new SportItem
        {
            Sport = Sport.Clinic,
            Name = "Clinic",
            Description = "Clinic"
        };

        public static SportItem Cricket { get; } = new SportItem
        {
            Sport = Sport.Cricket,
            Name = "Cricket",
            Description = "Cricket"
        };

        public static SportItem Cycling { get; } = new SportItem
        {
            Sport = Sport.Cycling,
            Name = "Cycling",
            Description = "Cycling"
        };

        public static SportItem Dance { get; } = new SportItem
        {
            Sport = Sport.Dance,
            Name = "Dance",
            Description = "Dance"
        };

        public static SportItem Diving { get; } = new SportItem
        {
            Sport = Sport.Diving,
            Name = "Diving",
            Description = "Diving"
        };
                
        public static SportItem FieldHockey { get; } = new SportItem
        {
            Sport = Sport.FieldHockey,
            Name = "FieldHockey",
            Description = "FieldHockey"
        };

        /// <summary>
        /// The Name keeps the slash and the following space exactly as written, and ToString
        /// returns that text unchanged.
        /// </summary>
        public static SportItem FootballSoccer { get; } = new SportItem
        {
            Sport = Sport.FootballSoccer,
            Name = "Football/ Soccer",
            Description = "Football/ Soccer"
        };

        public static SportItem GaelicFootball { get; } = new SportItem
        {
            Sport = Sport.GaelicFootball,
            Name = "Gaelic Football",
            Description = "Gaelic Football"
        }; 
        
        public static SportItem Golf { get; } = new SportItem
        {
            Sport = Sport.Golf,
            Name = "Golf",
            Description = "Golf"
        };
        
        public static SportItem Gymnastics { get; } = new SportItem
        {
            Sport = Sport.Gymnastics,
            Name = "Gymnastics",
            Description = "Gymnastics"
        };

        public static SportItem Handball { get; } = new SportItem
        {
            Sport = Sport.Handball,
            Name = "Handball",
            Description = "Handball"
        };

        public static SportItem HorseRacing { get; } = new SportItem
        {
            Sport = Sport.HorseRacing,
            Name = "Horse Racing",
            Description = "Horse Racing"
        };

        public static SportItem IceHockey { get; } = new SportItem
        {
            Sport = Sport.IceHockey,
            Name = "Ice Hockey",
            Description = "Ice Hockey"
        };

        public static SportItem Lacrosse { get; } = new SportItem
        {
            Sport = Sport.Lacrosse,
            Name = "Lacrosse",
            Description = "Lacrosse"
        };

        public static SportItem MartialArts { get; } = new SportItem
        {
            Sport = Sport.MartialArts,
            Name = "Martial Arts",
            Description = "Martial Arts"
        };

        public static SportItem MotorRacing { get; } = new SportItem
        {
            Sport = Sport.MotorRacing,
            Name = "Motor Racing",
            Description = "Motor Racing"
        };

        public static SportItem MountainBiking { get; } = new SportItem
        {
            Sport = Sport.MountainBiking,
            Name = "Mountain Biking",
            Description = "Mountain Biking"
        };

        public static SportItem MultiSports { get; } = new SportItem
        {
            Sport = Sport.MultiSports,
            Name = "Multi-sports",
            Description = "Multi-sports"
        };

        public static SportItem Netball { get; } = new SportItem
        {
            Sport = Sport.Netball,
            Name = "Netball",
            Description = "Netball"
        };

        public static SportItem Recreational { get; } = new SportItem
        {
            Sport = Sport.Recreational,
            Name = "Recreational",
            Description = "Recreational"
        };

        public static SportItem Research { get; } = new SportItem
        {
            Sport = Sport.Research,
            Name = "Research",
            Description = "Research"
        };

        public static SportItem Rowing { get; } = new SportItem
        {
            Sport = Sport.Rowing,
            Name = "Rowing",
            Description = "Rowing"
        };

        public static SportItem RugbyLeague { get; } = new SportItem
        {
            Sport = Sport.RugbyLeague,
            Name = "Rugby League",
            Description = "Rugby League"
        };

        public static SportItem RugbyUnion { get; } = new SportItem
        {
            Sport = Sport.RugbyUnion,
            Name = "Rugby Union",
            Description = "Rugby Union"
        };

        public static SportItem Sailing { get; } = new SportItem
        {
            Sport = Sport.Sailing,
            Name = "Sailing",
            Description = "Sailing"
        };

        public static SportItem Skateboarding { get; } = new SportItem
        {
            Sport = Sport.Skateboarding,
            Name = "Skateboarding",
            Description = "Skateboarding"
        };

        public static SportItem Skating { get; } = new SportItem
        {
            Sport = Sport.Skating,
            Name = "Skating",
            Description = "Skating"
        };

        public static SportItem Skiing { get; } = new SportItem
        {
            Sport = Sport.Skiing,
            Name = "Skiing",
            Description = "Skiing"
        };

        public static SportItem Softball { get; } = new SportItem
        {
            Sport = Sport.Softball,
            Name = "Softball",
            Description = "Softball"
        };

        public static SportItem Sumo { get; } = new SportItem
        {
            Sport = Sport.Sumo,
            Name = "Sumo",
            Description = "Sumo"
        };

        public static SportItem Surfing { get; } = new SportItem
        {
            Sport = Sport.Surfing,
            Name = "Surfing",
            Description = "Surfing"
        };

        public static SportItem Swimming { get; } = new SportItem
        {
            Sport = Sport.Swimming,
            Name = "Swimming",
            Description = "Swimming"
        };

        public static SportItem TableTennis { get; } = new SportItem
        {
            Sport = Sport.TableTennis,
            Name = "Table Tennis",
            Description = "Table Tennins"
        };

        public static SportItem Tennis { get; } = new SportItem
        {
            Sport = Sport.Tennis,
            Name = "Tennis",
            Description = "Tennis"
        };

        /// <summary>
        /// The property is named TrackAndField, but its enum member is Sport.TrackField. The
        /// dictionary keys on the enum member, so GetSportItem(Sport.TrackField) returns this
        /// instance.
        /// </summary>
        public static SportItem TrackAndField { get; } = new SportItem
        {
            Sport = Sport.TrackField,
            Name = "Track & Field",
            Description = "Track & Field"
        };

        public static SportItem Triathlon { get; } = new SportItem
        {
            Sport = Sport.Triathlon,
            Name = "Triathlon",
            Description = "Triathlon"
        };

        public static SportItem University { get; } = new SportItem
        {
            Sport = Sport.University,
            Name = "University",
            Description = "University"
        };

        public static SportItem Volleyball { get; } = new SportItem
        {
            Sport = Sport.Volleyball,
            Name = "Volleyball",
            Description = "Volleyball"
        };

        public static SportItem Weightlifting { get; } = new SportItem
        {
            Sport = Sport.Weightlifting,
            Name = "Weightlifting",
            Description = "Weightlifting"
        };

        public static SportItem Wrestling { get; } = new SportItem
        {
            Sport = Sport.Wrestling,
            Name = "Wrestling",
            Description = "Wrestling"
        };

        /// <summary>
        /// Other is an ordinary entry, separate from Unknown, and GetSportItem never substitutes
        /// one for the other.
        /// </summary>
        public static SportItem Other { get; } = new SportItem
        {
            Sport = Sport.Other,
            Name = "Other",
            Description = "Other"
        };

        public static SportItem Hurling { get; } = new SportItem
        {
            Sport = Sport.Hurling,
            Name = "Hurling",
            Description = "Hurling"
        };

        /// <summary>
        /// Hurling and Fencing come after Other rather than in alphabetical order. Order matters
        /// only in one way: every entry must be declared before AvailableSportItems, because that
        /// initializer reads these properties and would store null for any entry not yet
        /// initialized.
        /// </summary>
        public static SportItem Fencing { get; } = new SportItem
        {
            Sport = Sport.Fencing,
            Name = "Fencing",
            Description = "Fencing"
        };

        /// <summary>
        /// This should only be used as a defaut/ error state.
        /// </summary>
        public static SportItem Unknown { get; } = new SportItem
        {
            Sport = Sport.Unknown,
            Name = "Unknown",
            Description = "Unknown"
        };

        /// <summary>
        /// This is used to display available sports item to the user.
        /// </summary>
        public static Dictionary<Sport, SportItem> AvailableSportItems { get; } =
            new Dictionary<Sport, SportItem>
            {
                { Sport.AmericanFootball, AmericanFootball },
                { Sport.AustralianRulesFootball, AustralianRulesFootball },
                { Sport.Badminton, Badminton },
                { Sport.Baseball, Baseball },
                { Sport.Basketball, Basketball },
                { Sport.BeachVolleyball, BeachVolleyball },
                { Sport.Bowling, Bowling },
                { Sport.Boxing, Boxing },
                { Sport.Climbing, Climbing },
                { Sport.Clinic, Clinic },
                { Sport.Cricket, Cricket },
                { Sport.Cycling, Cycling },
                { Sport.Dance, Dance },
                { Sport.Diving, Diving },
                { Sport.FieldHockey, FieldHockey },
                { Sport.FootballSoccer, FootballSoccer },
                { Sport.GaelicFootball, GaelicFootball },
                { Sport.Golf, Golf },
                { Sport.Gymnastics, Gymnastics },
                { Sport.Handball, Handball },
                { Sport.HorseRacing, HorseRacing },
                { Sport.IceHockey, IceHockey },
                { Sport.Lacrosse, Lacrosse },
                { Sport.MartialArts, MartialArts },
                { Sport.MotorRacing, MotorRacing },
                { Sport.MountainBiking, MountainBiking },
                { Sport.MultiSports, MultiSports },
                { Sport.Netball, Netball },
                { Sport.Recreational, Recreational },
                { Sport.Research, Research },
                { Sport.Rowing, Rowing },
                { Sport.RugbyLeague, RugbyLeague },
                { Sport.RugbyUnion, RugbyUnion },
                { Sport.Sailing, Sailing },
                { Sport.Skateboarding, Skateboarding },
                { Sport.Skating, Skating },
                { Sport.Skiing, Skiing },
                { Sport.Softball, Softball },
                { Sport.Sumo, Sumo },
                { Sport.Surfing, Surfing },
                { Sport.Swimming, Swimming },
                { Sport.TableTennis, TableTennis },
                { Sport.Tennis, Tennis },
                { Sport.TrackField, TrackAndField },
                { Sport.Triathlon, Triathlon },
                { Sport.University, University },
                { Sport.Volleyball, Volleyball },
                { Sport.Weightlifting, Weightlifting },
                { Sport.Wrestling, Wrestling },
                { Sport.Other, Other },
                { Sport.Hurling, Hurling },
                { Sport.Fencing, Fencing },
                { Sport.Unknown, Unknown }
            };
    }
}
