/*
 * Numbers periods 0 to 7 from Last7Days to Custom; Last30Days and Last1Month are distinct members.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    ///     Defines the TimePeriod
    /// </summary>
    public enum TimePeriod
    {
        Last7Days = 0,
        Last30Days,
        Last1Month,
        Last3Months,
        Last6Months,
        Last9Months,
        Last12Months,
        Custom
    }
}
