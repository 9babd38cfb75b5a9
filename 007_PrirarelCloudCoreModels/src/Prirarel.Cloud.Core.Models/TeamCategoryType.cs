/*
 * Lists 25 team categories, numbered implicitly from 0 to 24 in listed order, each with a
 * Description holding its display text. No member has an explicit value, so inserting or
 * reordering members changes the numbers of the members after them. That in turn alters the
 * meaning of any value already stored as a number.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Core.Models
{
    public enum TeamCategoryType
    {
        [Description("Athletics")] Athletics,
        [Description("Bat Sports")] BatSports,
        [Description("College Sport")] CollegeSport,
        [Description("Combat Sport")] CombatSport,
        [Description("Court Based")] CourtBased,
        [Description("Cycling Group")] CyclingGroup,
        [Description("Dance Group")] DanceGroup,
        [Description("Field Based")] FieldBased,
        [Description("Fitness Category")] FitnessCategory,
        [Description("Football")] Football,
        [Description("Health Category")] HealthCategory,
        [Description("Ice Hockey Group")] IceHockeyGroup,
        [Description("Motorsport Group")] MotorsportGroup,
        [Description("Net Based")] NetBased,
        [Description("Other Group")] OtherGroup,
        [Description("Performance Centre")] PerformanceCentre,
        [Description("Racket Sports")] RacketSports,
        [Description("Rowing Group")] RowingGroup,
        [Description("Sporting Institute")] SportingInstitute,
        [Description("Surfing Group")] SurfingGroup,
        [Description("Swimming Group")] SwimmingGroup,
        [Description("Tactical Category")] TacticalCategory,
        /// <summary>
        /// The identifier keeps an underscore while its description uses a space, so comparing a
        /// member name with its description shows them as different.
        /// </summary>
        [Description("University Research")] University_Research,
        [Description("PRIRAREL Demo")] PRIRARELDemo,
        [Description("Workplace Category")] WorkplaceCategory
    }
}
