namespace LordaRio.UI.Controls
{
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.UI.Common;

    /// <summary>
    /// A menu item in the product's menu colours.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        public ToolStripMenuItemEx()
        {
            if (!CommonUtils.IsDesignMode)
            {
                BackColor = Colors.MenuItemsBackColor;
                ForeColor = Colors.FontColor;
            }
        }
    }
}
