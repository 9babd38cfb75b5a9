namespace Prirarel.RalriVex
{
    /// <summary>
    /// The test buttons of both programs (StartPause: the one button that starts and pauses; None: no button, the
    /// upload count).
    /// </summary>
    public enum TestButtonId
    {
        /// <summary>
        /// None is first, so it is the enum's default value, 0.
        /// </summary>
        None,
        Start,
        Pause,
        StartPause,
        Zero,
        Finish,
        Discard,
        Upload,
    }
}
