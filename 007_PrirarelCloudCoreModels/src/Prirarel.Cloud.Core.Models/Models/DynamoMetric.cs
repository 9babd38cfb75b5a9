/*
 * Lists measured quantities, each tagged with a DynamoUnitAttribute naming its unit, such as "N"
 * or "N s", which GetDynamoMetricUnit returns. Values are fixed from 0 to 9, so stored numbers
 * keep their meaning even if members are reordered.
 */
using Prirarel.Cloud.Core.Models.Attributes;

namespace Prirarel.Cloud.Core.Models.Models
{
    public enum DynamoMetric
    {
        [DynamoUnit("N")] MaxForceNewtons = 0,

        [DynamoUnit("N")] AvgForceNewtons = 1,

        [DynamoUnit("N s")]
        MaxImpulseNewtonSeconds = 2,

        [DynamoUnit("N s")]
        AvgImpulseNewtonSeconds = 3,

        [DynamoUnit("N/s")]
        MaxRateOfForceDevelopmentNewtonsPerSecond = 4,

        [DynamoUnit("N/s")]
        AvgRateOfForceDevelopmentNewtonsPerSecond = 5,

        [DynamoUnit("Degrees")]
        MaxRangeOfMotionDegrees = 6,

        [DynamoUnit("Degrees")]
        AvgRangeOfMotionDegrees = 7,

        [DynamoUnit("s")]
        AvgTimeToPeakForceSeconds = 8,

        [DynamoUnit("s")]
        MinTimeToPeakForceSeconds = 9
    }
}
