using System.Collections.Generic;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// The charts of the data uploader: draws the forces of a loaded test file.
    /// </summary>
    public interface ICharts
    {
        void ClearData();

        void DrawData(IEnumerable<double> forceLeft, IEnumerable<double> forceRight, int frequency = 50);

        void DrawData(IEnumerable<double> innerLeft, IEnumerable<double> innerRight,
            IEnumerable<double> outerLeft, IEnumerable<double> outerRight, int frequency = 50);
    }
}
