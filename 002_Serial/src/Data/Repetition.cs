using System.Collections.Generic;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// The repetition being recorded: its samples are gathered in RepetitionData.OutputList.
    /// </summary>
    public class Repetition
    {
        public int RepetitionNumber { get; set; }

        public NordBordData RepetitionData { get; set; } = new NordBordData { OutputList = new List<NordBordData>() };
    }
}
