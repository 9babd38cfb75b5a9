/*
 * Lists five report kinds, numbered 0 to 4 starting from Monitoring.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum ReportType
    {
        Monitoring = 0,
        TechnologyFD,
        TechnologyFF,
        TechnologyNB,
        DSI
    }
}
