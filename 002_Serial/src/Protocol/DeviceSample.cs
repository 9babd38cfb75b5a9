namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// One sample of the stream: the force of each channel in N.
    /// </summary>
    public class DeviceSample
    {
        public double[] Force { get; set; }
    }
}
