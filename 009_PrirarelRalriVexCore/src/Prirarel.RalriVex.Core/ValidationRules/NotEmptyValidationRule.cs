using System.Globalization;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// Implements text/object not empty validation rule
	/// </summary>
	/// <seealso cref="System.Windows.Controls.ValidationRule" />
	public class NotEmptyValidationRule : MessageFormatterValidationRule {
		/// <summary>
		/// Initializes a new instance of the <see cref="NotEmptyValidationRule"/> class.
		/// </summary>
		public NotEmptyValidationRule() : base("FieldIsRequired,FieldIsEmpty") { }

		/// <summary>
		/// Performs validation checks on a value.
		/// </summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>
		/// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
		/// </returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			// Null gets its own message (index 0), apart from blank text (index 1).
			if (value == null) {
				return GetResultWithFallback(0, "Field is required.");
			}

			// Values that are not strings are judged by their ToString text, so an object
			// rendering as whitespace counts as empty.
			string text = value as string ?? value.ToString();
			if (string.IsNullOrWhiteSpace(text)) { // Note: white spaces or empty string
				return GetResultWithFallback(1, "Field is empty.");
			}

			return ValidationResult.ValidResult;
		}
	}
}
