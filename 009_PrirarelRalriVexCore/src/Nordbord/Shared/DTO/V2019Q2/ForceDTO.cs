/*
 * Holds one timed force sample for the left and right sides, each also split into inner and outer,
 * with the time stored as a tick count so JSON carries a plain number.
 */
using Newtonsoft.Json;
using System;


namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class ForceDTO
    {
        public long Ticks { get; set; }

        public double LeftForce { get; set; }

        public double RightForce { get; set; }

        public double InnerLeftForce { get; set; }

        public double InnerRightForce { get; set; }

        public double OuterLeftForce { get; set; }

        public double OuterRightForce { get; set; }

        private DateTime timeStamp;
        [JsonIgnore]
        public DateTime TimeStamp
        {
            // Returns the cached DateTime only while Ticks still matches it; when Ticks was set
            // directly, as by deserialization, it builds a new DateTime from Ticks, whose Kind is
            // Unspecified.
            get => timeStamp.Ticks == Ticks ? timeStamp : new DateTime(Ticks);
            set
            {
                timeStamp = value;
                Ticks = timeStamp.Ticks;
            }
        }
    }
}
