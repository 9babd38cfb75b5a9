using System.Windows.Controls;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.ValidationRules {
	/// <summary>
	/// Implements the message formatter validation rule base class
	/// </summary>
	/// <seealso cref="System.Windows.Controls.ValidationRule" />
	public abstract class  MessageFormatterValidationRule : ValidationRule {
		/// <summary>
		/// Initializes a new instance of the <see cref="MessageFormatterValidationRule"/> class.
		/// </summary>
		/// <param name="messageKeys">The message keys.</param>
		public MessageFormatterValidationRule(string messageKeys) {
			// Null gives the single key "FieldIsRequired". An empty string gives one empty key,
			// which GetFormat treats as blank.
			MessageKeys = messageKeys ?? "FieldIsRequired";
		}

		/// <summary>
		/// Gets or sets the localize message title key.
		/// </summary>
		/// <value>
		/// The title key.
		/// </value>
		public string TitleKey { get; set; }

		/// <summary>
		/// Gets or sets the message keys that will be used to localization.
		/// </summary>
		/// <value>
		/// The message keys.
		/// </value>
		public string MessageKeys {
			// Round-trips with the setter: "A,B" becomes ["A","B"] and then "A,B" again. Parts are
			// not trimmed, so "A, B" yields the key " B".
			get { return MessageKeyArray != null ? string.Join(",", MessageKeyArray) : string.Empty; }
			set { MessageKeyArray = value?.Split(',') ?? new string[0]; }
		}

		/// <summary>
		/// Gets or sets the message keys that will be used to localization as a string array.
		/// </summary>
		/// <value>
		/// The message key array.
		/// </value>
		protected string[] MessageKeyArray { get; set; }

		/// <summary>
		/// Returns the localized key from the application resource.
		/// </summary>
		/// <param name="key">The string key.</param>
		/// <returns>The localized string of the key.</returns>
		protected string LookupKey(string key) {
			// The key is also passed as the default for the lookup.
			return StringUtils.GetAppResourceString(key, key);
		}

		/// <summary>
		/// Gets the localized message format string from the message keys with the specified index.
		/// </summary>
		/// <param name="formatterIndex">The formatter index.</param>
		/// <param name="fallback">The fallback.</param>
		/// <returns></returns>
		protected string GetFormat(int formatterIndex, string fallback = null) {
			int count = MessageKeyArray?.Length ?? 0;

			// An index that is out of range or blank falls back to key 0; with three keys, index 4
			// uses key 0. A blank key 0 stays blank.
			string key = (formatterIndex >= 0 && formatterIndex < count) ? MessageKeyArray[formatterIndex] : null;
			if (string.IsNullOrWhiteSpace(key)) {
				if (formatterIndex != 0 && count > 0) {
					key = MessageKeyArray[0];
				}
			}

			// The key can be null here, when there are no keys or key 0 is blank. The fallback
			// text, then "Invalid message", covers a blank result.
			string format = LookupKey(key);
			if (string.IsNullOrWhiteSpace(format)) {
				format = fallback ?? (!string.IsNullOrWhiteSpace(key) ? key : "Invalid message");
			}

			return format;
		}

		/// <summary>
		/// Gets the localized message from the message keys with the specified index.
		/// </summary>
		/// <param name="formatterIndex">The formatter index.</param>
		/// <param name="fallback">The fallback.</param>
		/// <param name="args">The arguments.</param>
		/// <returns></returns>
		protected string GetMessage(int formatterIndex, string fallback = null, params object[] args) {
			string format = GetFormat(formatterIndex, fallback);
			// The format is applied only when there are args, so braces in a message without args
			// stay literal.
			if (args != null && args.Length > 0) {
				format = string.Format(format, args);
			}

			// The title format wraps the message as its {0}.
			var title = LookupKey(TitleKey);
			if (!string.IsNullOrWhiteSpace(title)) {
				return string.Format(title, format);
			} else {
				return format;
			}
		}

		/// <summary>
		/// Gets the validation result with the specified fallback message.
		/// </summary>
		/// <param name="formatterIndex">The formatter index.</param>
		/// <param name="fallback">The fallback.</param>
		/// <returns></returns>
		protected ValidationResult GetResultWithFallback(int formatterIndex, string fallback) {
			return new ValidationResult(false, GetMessage(formatterIndex, fallback));
		}

		/// <summary>
		/// Gets the validation result with the specified fallback message format with parameters.
		/// </summary>
		/// <param name="formatterIndex">The formatter index.</param>
		/// <param name="fallback">The fallback.</param>
		/// <param name="args">The arguments.</param>
		/// <returns></returns>
		protected ValidationResult FormatResultWithFallback(int formatterIndex, string fallback, params object[] args) {
			return new ValidationResult(false, GetMessage(formatterIndex, fallback, args));
		}
	}
}
