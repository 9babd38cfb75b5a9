/*
 * Looks up a metric's unit by reflection: it finds the enum field named by metric.ToString(),
 * reads its DynamoUnitAttribute, and returns an empty string when none is attached;
 * MaxImpulseNewtonSeconds gives "N s".
 */
using System.Reflection;
using Prirarel.Cloud.Core.Models.Attributes;

namespace Prirarel.Cloud.Core.Models.Models
{
    public static class DynamoMetricEnumExtensions
    {
        public static string GetDynamoMetricUnit(this DynamoMetric metric)
        {
            var attribute = metric.GetType()
                .GetField(metric.ToString())
                .GetCustomAttribute(typeof(DynamoUnitAttribute)) as DynamoUnitAttribute;

            if (attribute is null)
            {
                return string.Empty;
            }

            return attribute.UnitInformation;
        }
    }
}
