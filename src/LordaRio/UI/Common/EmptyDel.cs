namespace LordaRio.UI.Common
{
    /// <summary>
    /// A piece of work a control hands to its UI thread.
    /// </summary>
    public delegate void EmptyDel();
}
