using System;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Base athlete test history model that contains details all <see cref="BaseAthleteTestHistory"/> derived classes need.
	/// </summary>
	public abstract class BaseAthleteTestHistory
	{
		/// <summary>
		/// Gets or sets the test unique identifier.
		/// </summary>
		public Guid TestId { get; set; }

		/// <summary>
		/// Gets or sets the test type unique identifier.
		/// </summary>
		public Guid TestTypeId { get; set; }

		/// <summary>
		/// Gets or sets the test date.
		/// </summary>
		public DateTime TestDateUTC { get; set; }
	}
}
