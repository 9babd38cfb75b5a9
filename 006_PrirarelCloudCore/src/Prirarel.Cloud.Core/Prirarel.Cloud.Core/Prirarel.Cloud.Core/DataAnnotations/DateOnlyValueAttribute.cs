/*
 * Marks a member as required and accepts only a string that parses exactly in the DateOnlyFormat
 * year-month-day pattern; any other type is rejected.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Prirarel.Cloud.Core.DataAnnotations
{
    /// <summary>
    /// Validate date inputs, with format check
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class DateOnlyValueAttribute : RequiredAttribute
    {
        public const string DateOnlyFormat = "yyyy-MM-dd";
        
        private const string DateFormatErrorMessage = "Expected date format YYYY-MM-DDD not received";
        
        /// <inheritdoc />
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The required check runs first, so null or blank input gets its own message rather
            // than the format message.
            var baseResult = base.IsValid(value, validationContext);
            
            if (ValidationResult.Success != baseResult)
            {
                return baseResult;
            }
            
            // A DateTime or other non-string value fails here even though it holds a date.
            if (!(value is string valueAsString))
            {
                return new ValidationResult(DateFormatErrorMessage);
            }

            // With DateTimeStyles.None, surrounding spaces or a time part make the parse fail, and
            // the null provider means the current culture.
            if (!DateTime.TryParseExact(valueAsString, DateOnlyFormat, null, DateTimeStyles.None, out DateTime _))
            {
                return new ValidationResult(DateFormatErrorMessage);
            }

            return ValidationResult.Success;
        }
    }
}
