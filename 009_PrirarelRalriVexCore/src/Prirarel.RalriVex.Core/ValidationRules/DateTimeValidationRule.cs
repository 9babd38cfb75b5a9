using System;
using System.Globalization;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// Implements DateTime value validation rule
	/// </summary>
	public class DateTimeValidationRule : MessageFormatterValidationRule {
		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeValidationRule"/> class.
		/// </summary>
		public DateTimeValidationRule() : base("FieldIsRequired,InvalidValue,ValueNewerThan,ValueOlderThan") { }

		/// <summary>
		/// Gets or sets a value indicating whether the check should allow the newest date-time = now or not.
		/// </summary>
		/// <value>
		///   <c>true</c> include current date; otherwise, <c>false</c>.
		/// </value>
		public bool IsNewestNow { get; set; } = true;

		/// <summary>
		/// Gets or sets the oldest year to be check against or null.
		/// </summary>
		/// <value>
		/// The minimum number.
		/// </value>
		public int? OldestYear { get; set; }

		/// <summary>
		/// Performs validation checks on a value.
		/// </summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>
		/// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
		/// </returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			// Message indexes follow the order of the names given to the base constructor: 0
			// FieldIsRequired, 1 InvalidValue, 2 ValueNewerThan, 3 ValueOlderThan.
			if (value == null) {
				return GetResultWithFallback(0, "Field is required.");
			}

			DateTime dr;
			// Only a boxed DateTime is accepted; strings or other types are rejected rather than
			// parsed.
			if (value is DateTime) {
				dr = (DateTime)value;
			} else {
				return GetResultWithFallback(1, "Not a valid date.");
			}

			// Both sides are cut to the local date, so any time later today still passes and
			// tomorrow fails.
			DateTime? newestDateTime = IsNewestNow ? DateTime.Now.Date : (DateTime?)null;
			if (newestDateTime.HasValue && dr.Date > newestDateTime.Value) {
				return FormatResultWithFallback(2, "Cannot be newer than {0}.", newestDateTime.Value.ToShortDateString());
			}

			// OldestYear = 2000 makes 1 January 2000 the earliest accepted day, inclusive; a year
			// outside 1-9999 makes this constructor throw.
			DateTime? oldestDateTime = OldestYear.HasValue ? new DateTime(OldestYear.Value, 1, 1) : (DateTime?)null;
			if (oldestDateTime.HasValue && dr.Date < oldestDateTime.Value) {
				return FormatResultWithFallback(3, "Cannot be older than {0}.", oldestDateTime.Value.ToShortDateString());
			}

			return ValidationResult.ValidResult;
		}
	}
}
