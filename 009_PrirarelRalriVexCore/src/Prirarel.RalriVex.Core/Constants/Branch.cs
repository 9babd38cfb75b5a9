namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// The branch the program was built from: a Release build is the master (production) build; other builds may
    /// choose their environment and show the developer settings.
    /// </summary>
    public sealed class Branch
    {
        private Branch(bool isMaster)
        {
            this.IsMaster = isMaster;
        }

#if DEBUG
        public static Branch Current { get; } = new Branch(false);
#else
        public static Branch Current { get; } = new Branch(true);
#endif

        public bool IsMaster { get; }
    }
}
