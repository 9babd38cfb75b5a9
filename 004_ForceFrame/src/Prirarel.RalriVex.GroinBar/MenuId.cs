namespace Prirarel.RalriVex.GroinBar
{
    /// <summary>
    /// The items of the menu bar.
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
        About
    }
}
