/*
 * Holds one groin bar history entry's peak inner and outer force for each leg, and pairs each side
 * into a new ForceSet on every read.
 */
namespace Prirarel.RalriVex.Core.Models
{
    public class GroinBarAthleteTestHistory : BaseAthleteTestHistory
    {
        public double InnerLeftMaxForce { get; set; }

        public double InnerRightMaxForce { get; set; }

        public double OuterLeftMaxForce { get; set; }

        public double OuterRightMaxForce { get; set; }

        public ForceSet InnerForceSet => new ForceSet(InnerLeftMaxForce, InnerRightMaxForce);

        public ForceSet OuterForceSet => new ForceSet(OuterLeftMaxForce, OuterRightMaxForce);
    }
}
