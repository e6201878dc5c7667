namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The commands the controller passes between the program's screens.
    /// </summary>
    public enum UGCommand
    {
        RequestMailboxes,
        GetTreeRootIdList,
        SelectNode,
        EnableDestinationTab,
        EsConnected
    }
}
