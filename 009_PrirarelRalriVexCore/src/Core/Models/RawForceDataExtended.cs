/*
 * Extends a raw force sample with outer forces for each leg and reuses the base LeftForce and
 * RightForce as the inner forces. The inner aliases and the ForceSet wrappers are left out of both
 * data-contract serialization and CSV mapping. Only the outer forces are added to the CSV, at
 * indices 5 and 6.
 */
using System;
using CsvHelper.Configuration.Attributes;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.Models
{
    public class RawForceDataExtended : RawForceData
    {
        #region Inner Left/Inner Right aliases

        [IgnoreDataMember]
        [Ignore]
        public double InnerLeftForce
        {
            get => LeftForce;
            set => LeftForce = value;
        }

        [IgnoreDataMember]
        [Ignore]
        public double InnerRightForce
        {
            get => RightForce;
            set => RightForce = value;
        }

        #endregion

        [Index(5)]
        public double OuterLeftForce { get; set; }

        [Index(6)]
        public double OuterRightForce { get; set; }

        #region Data Wrappers

        [IgnoreDataMember]
        [Ignore]
        public ForceSet InnerForceSet => new ForceSet(InnerLeftForce, InnerRightForce);

        [IgnoreDataMember]
        [Ignore]
        public ForceSet OuterForceSet => new ForceSet(OuterLeftForce, OuterRightForce);

        #endregion

        /// <summary>
        /// Returns a new instance of RawForceData with simplified info - only max values for each leg.
        /// Keeps ticks information.
        /// </summary>
        /// <returns></returns>
        public RawForceData SimplifyToRawForceData()
        {
            // For each leg, keeps the reading with the larger magnitude, sign included. For
            // example, inner -40 and outer 25 gives -40. On a tie the outer value wins because the
            // comparison is strict.
            return new RawForceData
            {
                Ticks = Ticks,
                LeftForce = Math.Abs(InnerLeftForce) > Math.Abs(OuterLeftForce) ? InnerLeftForce : OuterLeftForce,
                RightForce = Math.Abs(InnerRightForce) > Math.Abs(OuterRightForce) ? InnerRightForce : OuterRightForce,
            };
        }
    }
}
