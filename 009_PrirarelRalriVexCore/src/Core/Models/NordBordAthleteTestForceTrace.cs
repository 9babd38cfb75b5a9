/*
 * Carries one NordBord test's raw force samples with its athlete, test, test type and UTC time.
 * The Required attributes mark what data-annotation validation demands; Device and Notes are
 * optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
	public class NordBordAthleteTestForceTrace : IAthleteTestForceTrace
	{
		[Required]
		public Guid AthleteId { get; set; }

		[Required]
		public Guid TestId { get; set; }

		[Required]
		public Guid TestTypeId { get; set; }

		[Required]
		public RawForceData[] Forces { get; set; }

		public string Device { get; set; }

		[Required]
		public DateTime TestDateUTC { get; set; }

		public string Notes { get; set; }
	}
}
