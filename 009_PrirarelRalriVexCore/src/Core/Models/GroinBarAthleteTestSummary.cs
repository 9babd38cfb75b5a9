/*
 * Carries the summary figures of one groin bar test: for the inner and outer side and for each
 * leg, the impulse, average force, peak force and repetition count, plus the test position
 * identifier. Every member is a plain auto-property with no checks or derived values, so whatever
 * fills it sets each figure directly.
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class GroinBarAthleteTestSummary : BaseAthleteTestSummary, IAthleteTestSummary
    {

        #region Inner/Outer Stats - almost all types with Left/Right versions for each Side

        #region TestPositionId

        public Guid TestPositionId { get; set; }

        #endregion

        #region Outer Stats

        #region Outer Scientific Stats

        #region Impulse

        /// <summary>
        /// Right comes before Left in each pair in this class, while the history and raw force
        /// models list Left first, so match members by name rather than by order.
        /// </summary>
        public double OuterRightImpulse { get; set; }

        public double OuterLeftImpulse { get; set; }

        #endregion

        #region AvgForce

        public double OuterRightAvgForce { get; set; }

        public double OuterLeftAvgForce { get; set; }

        #endregion

        #endregion

        #region Outer MaxForce

        /// <summary>
        /// These peak force names are the same as those in GroinBarAthleteTestHistory.
        /// </summary>
        public double OuterRightMaxForce { get; set; }

        public double OuterLeftMaxForce { get; set; }

        #endregion

        #endregion

        #region Inner Stats

        #region Inner Scientific Stats

        #region Impulse

        /// <summary>
        /// Inner counterparts of the outer figures above, in the same Right-then-Left order.
        /// </summary>
        public double InnerRightImpulse { get; set; }

        public double InnerLeftImpulse { get; set; }

        #endregion

        #region AvgForce

        public double InnerRightAvgForce { get; set; }

        public double InnerLeftAvgForce { get; set; }

        #endregion

        #endregion

        #region Inner MaxForce

        public double InnerRightMaxForce { get; set; }

        public double InnerLeftMaxForce { get; set; }

        #endregion

        #region Repetitions
        /// <summary>
        /// Repetitions refers to the amount of times Athlete has contracted its groin muscles during the test, ie how
        /// many times she has put the pressure on the custom GroinBar device.
        /// </summary>

        public int InnerLeftRepetitions { get; set; }

        /// <summary>
        /// The remaining repetition counts for the other side and leg combinations.
        /// </summary>
        public int InnerRightRepetitions { get; set; }

        public int OuterLeftRepetitions { get; set; }

        public int OuterRightRepetitions { get; set; }
        #endregion

        #endregion

        #endregion

    }
}
