/*
 * Event arguments that report whether the left side and the right side of a repetition are done.
 * The parameterless constructor leaves both flags false.
 */
namespace Prirarel.RalriVex.Core.Events
{
    using System;

    /// <summary>
    /// Completed Repetition Event Args
    /// </summary>
    public class CompletedRepetitionEventArgs : EventArgs
    {
        public CompletedRepetitionEventArgs() { }

        public CompletedRepetitionEventArgs(bool isLeftDone, bool isRightDone)
        {
            this.IsLeftDone = isLeftDone;
            this.IsRightDone = isRightDone;
        }

        /// <summary>
        /// True when either side is done, not only both; for example, left true and right false
        /// gives true.
        /// </summary>
        public bool IsDone
        {
            get => this.IsLeftDone || this.IsRightDone;
        }

        public bool IsLeftDone { get; set; }

        public bool IsRightDone { get; set; }
    }
}
