/*
 * Joints with explicit values where needed: Hip, Ankle and Knee count on from Hamstring as 2, 3
 * and 4, Shoulder is 5, 6 is unused, and 0 matches no member.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Joint
    {
        [Description("Invalid")] 
        Invalid = -1,
        [Description("Hamstring")] 
        Hamstring = 1,
        [Description("Hip")] 
        Hip ,
        [Description("Ankle")] 
        Ankle ,
        [Description("Knee")] 
        Knee ,
        [Description("Shoulder")] 
        Shoulder = 5,
        [Description("Neck")] 
        Neck = 7,
        [Description("Elbow")]
        Elbow = 8,
        [Description("Dyno")] 
        Dyno = 998,
        [Description("Custom")] 
        Custom = 999,
    }
}
