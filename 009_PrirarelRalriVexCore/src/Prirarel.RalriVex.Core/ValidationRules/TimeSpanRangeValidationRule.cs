using System;
using System.Windows.Controls;
using Prirarel.RalriVex.Core.Converters;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// Implements timespan value range validation rule
	/// </summary>
	public class TimeSpanRangeValidationRule : MessageFormatterValidationRule {
		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSpanRangeValidationRule"/> class.
		/// </summary>
		public TimeSpanRangeValidationRule() : base("FieldIsRequired,InvalidValue,ValueRange,ValueLessThan") {
			// With these defaults only a negative span fails the range check.
			Min = TimeSpan.Zero;
			Max = TimeSpan.MaxValue;
		}

		/// <summary>
		/// Gets or sets the minimum timespan value.
		/// </summary>
		/// <value>
		/// The minimum timespan value.
		/// </value>
		public TimeSpan Min { get; set; }

		/// <summary>
		/// Gets or sets the maximum timespan value.
		/// </summary>
		/// <value>
		/// The maximum timespan value.
		/// </value>
		public TimeSpan Max { get; set; }

		/// <summary>
		/// Performs validation checks on a value.
		/// </summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>
		/// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
		/// </returns>
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
			if (value == null) {
				return GetResultWithFallback(0, "Field is required.");
			}

			var convert = new TimeSpanConverter();
			// A result that is not a TimeSpan becomes null through the as-cast and is reported as
			// invalid.
			var timeSpan = convert.ConvertBack(value, typeof(TimeSpan), null, cultureInfo) as TimeSpan?;
			if (!timeSpan.HasValue) {
				return GetResultWithFallback(1, "Not a valid timespan.");
			}

			// Both bounds are inclusive: a value equal to Min or Max is valid.
			if (timeSpan.Value < Min || timeSpan.Value > Max) {
				// When Max is still TimeSpan.MaxValue, only the lower bound can have failed, so
				// the message names Min alone (index 3).
				if (Max == TimeSpan.MaxValue) {
					return FormatResultWithFallback(3, "Timespan cannot be less than: {0}.", Min);
				} else {
					return FormatResultWithFallback(2, "Please enter timespan in the range: {0} - {1}.", Min, Max);
				}
			}
			return ValidationResult.ValidResult;
		}
	}
}
