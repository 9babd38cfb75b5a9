using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Prirarel.Cloud.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Inspects the value of an Enum and returns it's DescriptionAttribute where specified else return the .ToString() value of Enum
        /// </summary>
        public static string GetDescription(this Enum genericEnum)
        {
            var memberInfo = genericEnum.GetType().GetMember(genericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Count() > 0)
                {
                    return ((System.ComponentModel.DescriptionAttribute)attributes.ElementAt(0)).Description;
                }
            }
            return genericEnum.ToString();
        }
    }
}
