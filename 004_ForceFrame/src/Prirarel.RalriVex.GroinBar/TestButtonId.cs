namespace Prirarel.RalriVex.GroinBar
{
    // TEMPORARY until the shared TestButtonId lands (nordbord branch)
    public enum TestButtonId { None, Start, Pause, StartPause, Zero, Finish, Discard, Upload }
}
