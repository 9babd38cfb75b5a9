/*
 * Applies the base required check to a member only when a named property on the same object equals
 * a target value; otherwise the member passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Core.DataAnnotations
{
    /// <summary>
    /// Only validate if another field/property equals a specified value
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredIfAttribute : RequiredAttribute
    {
        public RequiredIfAttribute(string dependentProperty, object targetValue)
        {
            this.DependentProperty = dependentProperty;
            this.TargetValue = targetValue;
        }

        public string DependentProperty { get; set; }

        public object TargetValue { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // GetProperty looks up a public property by name; if none exists, the rule is skipped
            // and the member passes.
            var property = validationContext.ObjectInstance.GetType().GetProperty(this.DependentProperty);
            if (!(property is null))
            {
                var propertyValue = property.GetValue(validationContext.ObjectInstance, null);
                // Two nulls match; otherwise Equals decides, so a boxed int target of 1 does not
                // match a long property holding 1.
                if (propertyValue is null && this.TargetValue is null || propertyValue != null && propertyValue.Equals(this.TargetValue))
                {
                    // Calls the inherited required test, where null fails and, by default, an
                    // empty or whitespace string fails too.
                    if (!this.IsValid(value))
                    {
                        return new ValidationResult(this.ErrorMessage, new[] { validationContext.MemberName });
                    }
                }
            }

            return ValidationResult.Success;
        }
    }
}
