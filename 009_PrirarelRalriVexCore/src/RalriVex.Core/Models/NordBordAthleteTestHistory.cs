/*
 * Holds one NordBord history entry's peak force per leg, paired into a new ForceSet on each read.
 */
namespace Prirarel.RalriVex.Core.Models
{
	public class NordBordAthleteTestHistory : BaseAthleteTestHistory
	{
		public double LeftMaxForce { get; set; }

		public double RightMaxForce { get; set; }

		public ForceSet ForceSet => new ForceSet(LeftMaxForce, RightMaxForce);
	}
}
