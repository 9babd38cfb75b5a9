using System;
using System.Globalization;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// Implements number value range validation rule
	/// </summary>
	public class NumberRangeValidationRule : MessageFormatterValidationRule {
		/// <summary>
		/// Initializes a new instance of the <see cref="NumberRangeValidationRule"/> class.
		/// </summary>
		public NumberRangeValidationRule() : base("FieldIsRequired,InvalidValue,ValueRange,ValueLessThan,ValueGreaterThan") { }

		/// <summary>
		/// Gets or sets the minimum number or null.
		/// </summary>
		/// <value>
		/// The minimum number.
		/// </value>
		public double? Min { get; set; }

		/// <summary>
		/// Gets or sets the maximum number or null.
		/// </summary>
		/// <value>
		/// The maximum number.
		/// </value>
		public double? Max { get; set; }

		/// <summary>
		/// Performs validation checks on a value.
		/// </summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>
		/// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
		/// </returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			// Key indexes follow the constructor list: 0 FieldIsRequired, 1 InvalidValue, 2
			// ValueRange, 3 ValueLessThan, 4 ValueGreaterThan.
			if (value == null) {
				return GetResultWithFallback(0, "Field is required.");
			}

			// Both the conversion and the parse use the current culture, not cultureInfo.
			if (!double.TryParse(Convert.ToString(value), out double dr)) {
				if (value is string strValue) {
					// Empty text, "auto" and "default", in any case, count as valid values.
					if (string.IsNullOrEmpty(strValue) || strValue.Equals("auto", StringComparison.OrdinalIgnoreCase) || strValue.Equals("default", StringComparison.OrdinalIgnoreCase)) {
						return ValidationResult.ValidResult;
					}
				}
				return GetResultWithFallback(1, "Not a valid number.");
			}

			// Bounds are inclusive: with Min 1 and Max 10, both 1 and 10 pass. When both bounds
			// are set, a single range message is used.
			if (Min.HasValue && Max.HasValue) {
				if (dr < Min || dr > Max) {
					return FormatResultWithFallback(2, "Please enter number in the range: {0} - {1}.", Min, Max);
				}
			} else {
				if (Min.HasValue && dr < Min) {
					return FormatResultWithFallback(3, "Number cannot be less than {0}.", Min);
				} else if (Max.HasValue && dr > Max) {
					return FormatResultWithFallback(4, "Number cannot be greater than {0}.", Max);
				}
			}

			return ValidationResult.ValidResult;
		}
	}
}
