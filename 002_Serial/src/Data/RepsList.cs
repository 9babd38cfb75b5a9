namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// A finished repetition: its peak forces and torques and the sample at the peak.
    /// </summary>
    public class RepsList
    {
        public int Id { get; set; }

        public double Left { get; set; }

        public double Right { get; set; }

        public double LeftTorque { get; set; }

        public double RightTorque { get; set; }

        public bool EnableCheckBox { get; set; }

        public int SequenceNumber { get; set; }

        public Reps.Type RepType { get; set; }

        public NordBordData RepetitionData { get; set; }

        public NordBordData RepetitionData2 { get; set; }
    }
}
