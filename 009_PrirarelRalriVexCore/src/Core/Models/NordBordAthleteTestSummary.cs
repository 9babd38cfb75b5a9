using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Athlete test summary model.
	/// </summary>
	/// <seealso cref="Prirarel.RalriVex.Core.Models.IAthleteTestSummary" />
	public class NordBordAthleteTestSummary : BaseAthleteTestSummary, IAthleteTestSummary
	{
		/// <summary>
		/// Gets or sets the left maximum force in newtons.
		/// </summary>
		public double LeftMaxForce { get; set; }

		/// <summary>
		/// Gets or sets the right maximum force in newtons.
		/// </summary>
		public double RightMaxForce { get; set; }

		/// <summary>
		/// Gets or sets the left average force in newtons.
		/// </summary>
		public double LeftAvgForce { get; set; }

		/// <summary>
		/// Gets or sets the right average force in newtons.
		/// </summary>
		public double RightAvgForce { get; set; }

		/// <summary>
		/// Gets or sets the left max torque in NM.
		/// </summary>
		public double LeftTorque { get; set; }

		/// <summary>
		/// Gets or sets the right max torque in NM.
		/// </summary>
		public double RightTorque { get; set; }

		/// <summary>
		/// Gets or sets the left impulse in Ns.
		/// </summary>
		public double LeftImpulse { get; set; }

		/// <summary>
		/// Gets or sets the right impulse in Ns.
		/// </summary>
		public double RightImpulse { get; set; }

		/// <summary>
		/// Gets or sets the left repetitions.
		/// </summary>
		public int LeftRepetitions { get; set; }

		/// <summary>
		/// Gets or sets the right repetitions.
		/// </summary>
		public int RightRepetitions { get; set; }

		/// <summary>
		/// Gets or sets the left calibration.
		/// </summary>
		public double LeftCalibration { get; set; }

		/// <summary>
		/// Gets or sets the right calibration.
		/// </summary>
		public double RightCalibration { get; set; }
	}
}
