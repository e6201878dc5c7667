using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Link label whose link is given as text (LinkText) instead of a position, so the link
    /// stays on the right words when the label is translated or its text changes.
    /// </summary>
    public class LinkLabelWithLocalization : LinkLabel
    {
        private string linkText = string.Empty;

        /// <summary>
        /// The part of Text that is the link.
        /// </summary>
        public string LinkText
        {
            get { return linkText; }
            set
            {
                linkText = value;
                UpdateLinkArea();
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                UpdateLinkArea();
            }
        }

        /// <summary>
        /// Moves the link onto LinkText; where Text does not hold it the link stays where it was.
        /// </summary>
        private void UpdateLinkArea()
        {
            if (string.IsNullOrEmpty(linkText) || string.IsNullOrEmpty(base.Text))
                return;
            int start = base.Text.IndexOf(linkText);
            if (start >= 0)
                this.LinkArea = new LinkArea(start, linkText.Length);
        }
    }
}
