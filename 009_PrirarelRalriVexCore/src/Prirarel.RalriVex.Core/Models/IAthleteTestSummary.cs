using System;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// The summary of an athlete's test, NordBord's or ForceFrame's, as it is uploaded.
    /// </summary>
    public interface IAthleteTestSummary
    {
        Guid AthleteId { get; set; }

        Guid TestId { get; set; }

        Guid TestTypeId { get; set; }

        string Device { get; set; }

        string Notes { get; set; }

        DateTime TestDateUTC { get; set; }
    }
}
