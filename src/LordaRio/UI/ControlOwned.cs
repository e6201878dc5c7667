namespace LordaRio.UI
{
    /// <summary>
    /// The workspaces of the main window: the browsed database and the destination (a live
    /// Exchange mailbox).
    /// </summary>
    public enum ControlOwned
    {
        Main,
        Destination
    }
}
