using System;
using System.ComponentModel;
using System.Reflection;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public static class EnumExtension
    {
        /// <summary>
        /// Gets the text of the value's <see cref="DescriptionAttribute"/>, or its name where it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        /// <summary>
        /// Gets whether the value is one of its enum's named values.
        /// </summary>
        public static bool IsDefined(this Enum value)
        {
            return Enum.IsDefined(value.GetType(), value);
        }
    }
}
