/*
 * Holds one force sample: a time kept as raw ticks and four force readings, inner and outer for
 * each side.
 */
using System;
using Newtonsoft.Json;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class ForceDTO
    {
        /// <summary>
        /// Caches the last DateTime given to TimeStamp so that its DateTimeKind survives a read.
        /// </summary>
        private DateTime timeStamp;
        
        public long Ticks { get; set; }
        public double InnerLeftForce { get; set; }
        public double InnerRightForce { get; set; }
        public double OuterLeftForce { get; set; }
        public double OuterRightForce { get; set; }

        /// <summary>
        /// Json.NET writes only Ticks, and TimeStamp is rebuilt from it on read.
        /// </summary>
        [JsonIgnore]
        public DateTime TimeStamp
        {
            // The cached value is returned while its ticks still match Ticks. Once Ticks is set on
            // its own, as after deserialization, a new DateTime with Unspecified kind is built.
            // With Ticks at 0 the default cache matches, and DateTime.MinValue comes back.
            get => timeStamp.Ticks == Ticks ? timeStamp : new DateTime(Ticks);
            set
            {
                timeStamp = value;
                Ticks = timeStamp.Ticks;
            }
        }
    }
}
