/*
 * Extends the required check so that an empty Guid or a default DateTime also counts as missing.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Core.DataAnnotations
{
    /// <summary>
    /// Validates non-default values (GUID and DATETIME)
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.Property, AllowMultiple = false)]
    public class RequiredNonDefaultAttribute : RequiredAttribute
    {
        public override bool IsValid(object value)
        {
            switch (value)
            {
                case Guid inputAsGuid:
                    return inputAsGuid != Guid.Empty;
                case DateTime inputAsDateTime:
                    return inputAsDateTime != default(DateTime);
            }

            // Any other type, including null, falls back to the plain required test.
            return base.IsValid(value);
        }
    }
}
