/*
 * Attaches a unit string to an enum field, which DynamoMetricEnumExtensions reads back through
 * reflection.
 */
using System;

namespace Prirarel.Cloud.Core.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DynamoUnitAttribute : Attribute
    {
        public DynamoUnitAttribute(string unitInformation)
        {
            UnitInformation = unitInformation;
        }

        public string UnitInformation { get; }
    }
}
