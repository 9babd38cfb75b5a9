namespace Prirarel.RalriVex
{
    /// <summary>
    /// The items of both programs' menu bar.
    /// </summary>
    public enum MenuId
    {
        Device,
        Program,
        Athlete,
        Position,
        History,
        Settings,
        Support,
        About,
    }
}
