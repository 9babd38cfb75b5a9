using System;
using System.ComponentModel;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// A left/right pair of values (forces, times in zone, work) with its dominant side and ratio.
    /// </summary>
    public interface IDataPair : INotifyPropertyChanged
    {
        string ID { get; set; }

        DateTimeOffset Date { get; set; }

        double Left { get; set; }

        double Right { get; set; }

        double Ratio { get; }

        Side Dominant { get; }
    }
}
