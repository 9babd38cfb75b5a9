/*
 * States of a training session with explicit values 0 to 12 and status text held in descriptions.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum TrainingState
    {
        [Description("")]
        None = 0,
        [Description("Starting Program")]
        ProgramStart = 1,
        [Description("Starting Next Exercise")]
        ProgramStartNext = 2,
        [Description("Start page closed")]
        StartClosed = 3,
        [Description("Skipping")]
        Skip = 4,
        [Description("Get into position...")]
        GetReady = 5,
        [Description("Get into the Target Zone...")]
        Ramp = 6,
        [Description("Hold in the Target Zone...")]
        Training = 7,
        /// <summary>
        /// RestRep and RestSet share the text "Resting", so a description cannot tell them apart;
        /// Finished has no Description at all.
        /// </summary>
        [Description("Resting")]
        RestRep = 8,
        [Description("Resting")]
        RestSet = 9,
        Finished = 10,
        [Description("Paused")]
        Paused = 11,
        [Description("Zeroing")]
        ResetZero = 12,
    }
}
