/*
 * Holds a single byte command value, shared process-wide through static state.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public static class CurrentCommand
    {
        /// <summary>
        /// Defaults to zero until set; reads and writes use no locking.
        /// </summary>
        public static byte Command { get; set; }
    }
}
