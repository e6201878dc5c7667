namespace LordaRio.UI.UserControls
{
    using System;

    public delegate void NavigatingEventHandler(object sender, NavigatingEventArgs e);

    /// <summary>
    /// A link of the messages' text view was clicked: Link is its target (the href of the
    /// message's anchor).
    /// </summary>
    public class NavigatingEventArgs : EventArgs
    {
        public string Link { get; private set; }

        public NavigatingEventArgs(string link)
        {
            Link = link;
        }
    }
}
