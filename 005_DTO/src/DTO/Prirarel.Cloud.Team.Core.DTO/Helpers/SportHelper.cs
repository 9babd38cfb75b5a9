/*
 * Turns display text into a Sport value by exact, case-sensitive matching against a fixed list of
 * names, and returns Sport.Unknown when nothing matches. ToSport is an extension method, so
 * callers write text.ToSport(). A match can only produce Sport values 1 to 52. The members
 * numbered 53 to 72 in Sport have no case here, so their text yields Unknown. In three places the
 * accepted strings differ from the Description texts on Sport: "Football/Soccer", "Multi-sports"
 * and "Track & Field".
 */
using System;

namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2.Helpers
{
    /// <summary>
    /// Static so that it can hold the extension method; it keeps no state between calls.
    /// </summary>
    public static class SportHelper
    {

        /// <summary>
        /// Never throws on bad input. Null, blank and misspelled text all return Unknown, so the
        /// result alone cannot tell these cases apart.
        /// </summary>
        public static Sport ToSport(this String sport)
        {
            // Null, empty and whitespace-only input skip the switch and fall through to the final
            // return. For example, "   " gives Unknown.
            if (!String.IsNullOrWhiteSpace(sport))
            {
                // A string switch compares ordinally, with no trimming or case folding. Only
                // "Golf" gives Golf; "golf" or " Golf" gives Unknown.
                switch (sport)
                {
                    case "American Football":
                        return Sport.AmericanFootball;
                    case "Australian Rules Football":
                        return Sport.AustralianRulesFootball;
                    case "Badminton":
                        return Sport.Badminton;
                    case "Baseball":
                        return Sport.Baseball;
                    case "Basketball":
                        return Sport.Basketball;
                    case "Beach Volleyball":
                        return Sport.BeachVolleyball;
                    case "Bowling":
                        return Sport.Bowling;
                    case "Boxing":
                        return Sport.Boxing;
                    case "Climbing":
                        return Sport.Climbing;
                    case "Clinic":
                        return Sport.Clinic;
                    case "Cricket":
                        return Sport.Cricket;
                    case "Cycling":
                        return Sport.Cycling;
                    case "Dance":
                        return Sport.Dance;
                    case "Diving":
                        return Sport.Diving;
                    case "Field Hockey":
                        return Sport.FieldHockey;
                    // The slash form is the only one accepted. FootballSoccer's Description text
                    // "Football Soccer" reaches the default case and returns Unknown.
                    case "Football/Soccer":
                        return Sport.FootballSoccer;
                    case "Gaelic Football":
                        return Sport.GaelicFootball;
                    case "Golf":
                        return Sport.Golf;
                    case "Gymnastics":
                        return Sport.Gymnastics;
                    case "Handball":
                        return Sport.Handball;
                    case "Horse Racing":
                        return Sport.HorseRacing;
                    case "Ice Hockey":
                        return Sport.IceHockey;
                    case "Lacrosse":
                        return Sport.Lacrosse;
                    case "Martial Arts":
                        return Sport.MartialArts;
                    case "Motor Racing":
                        return Sport.MotorRacing;
                    case "Mountain Biking":
                        return Sport.MountainBiking;
                    // Hyphenated, with a lower-case s. MultiSports's Description text "Multi
                    // Sports" returns Unknown.
                    case "Multi-sports":
                        return Sport.MultiSports;
                    case "Netball":
                        return Sport.Netball;
                    case "Recreational":
                        return Sport.Recreational;
                    case "Research":
                        return Sport.Research;
                    case "Rowing":
                        return Sport.Rowing;
                    case "Rugby League":
                        return Sport.RugbyLeague;
                    case "Rugby Union":
                        return Sport.RugbyUnion;
                    case "Sailing":
                        return Sport.Sailing;
                    case "Skateboarding":
                        return Sport.Skateboarding;
                    case "Skating":
                        return Sport.Skating;
                    case "Skiing":
                        return Sport.Skiing;
                    case "Softball":
                        return Sport.Softball;
                    case "Sumo":
                        return Sport.Sumo;
                    case "Surfing":
                        return Sport.Surfing;
                    case "Swimming":
                        return Sport.Swimming;
                    case "Table Tennis":
                        return Sport.TableTennis;
                    case "Tennis":
                        return Sport.Tennis;
                    // Ampersand form only. The Description text "Track Field" is not matched.
                    case "Track & Field":
                        return Sport.TrackField;
                    case "Triathlon":
                        return Sport.Triathlon;
                    case "University":
                        return Sport.University;
                    case "Volleyball":
                        return Sport.Volleyball;
                    case "Weightlifting":
                        return Sport.Weightlifting;
                    case "Wrestling":
                        return Sport.Wrestling;
                    // Other (50) is a distinct value from Unknown (999) and is returned only for
                    // the literal "Other".
                    case "Other":
                        return Sport.Other;
                    case "Hurling":
                        return Sport.Hurling;
                    case "Fencing":
                        return Sport.Fencing;
                    // Also catches names of Sport members 53 to 72, such as "Gym" or "Military",
                    // because they have no case above.
                    default:
                        return Sport.Unknown;
                }
            }
            // Reached only when the input is null, empty or whitespace.
            return Sport.Unknown;
        }
    }
}
