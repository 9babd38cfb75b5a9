using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Base athlete test summary model that contains details all <see cref="IAthleteTestSummary"/> derived classes need.
	/// </summary>
	/// <seealso cref="IAthleteTestSummary" />
	public abstract class BaseAthleteTestSummary : IAthleteTestSummary
	{
		/// <summary>
		/// Gets or sets the athlete unique unique identifier.
		/// </summary>
		[Required]
		public Guid AthleteId { get; set; }

		/// <summary>
		/// Gets or sets the test unique identifier.
		/// </summary>
		[Required]
		public Guid TestId { get; set; }

		/// <summary>
		/// Gets or sets the test type unique identifier.
		/// </summary>
		[Required]
		public Guid TestTypeId { get; set; }

		/// <summary>
		/// Gets or sets the name of the device used.
		/// </summary>
		/// <value>
		/// The name of the device used.
		/// </value>
		public string Device { get; set; }

		/// <summary>
		/// Gets or sets the notes.
		/// </summary>
		public string Notes { get; set; }

		/// <summary>
		/// Gets or sets the test date.
		/// </summary>
		/// <value>
		/// The test date.
		/// </value>
		[Required]
		public DateTime TestDateUTC { get; set; }

		/// <summary>
		/// Gets or sets the added UTC time.
		/// </summary>
		public DateTime AddedUTC { get; set; }
	}
}
