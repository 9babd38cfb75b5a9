/*
 * Session summary item with a program instance, extended by left and right impulse, stability and
 * time-in-zone values named like those on the repetition summary.
 */
namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public class SessionSummaryItemWithInstanceAndMetricsDto :
        SessionSummaryItemWithInstanceDto
    {
        public double ImpulseLeft { get; set; }

        public double ImpulseRight { get; set; }

        public double StabilityLeft { get; set; }

        public double StabilityRight { get; set; }

        public double TimeInZoneLeft { get; set; }

        public double TimeInZoneRight { get; set; }
    }
}
