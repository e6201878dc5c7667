namespace LordaRio.UI.UserControls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using LordaRio.Resources;

    /// <summary>
    /// A tab control that draws its tabs in the product's tab colours; while DisplayDisabled is
    /// set (the destination with no mailbox attached) its tabs are drawn greyed, in the inactive
    /// colour.
    /// </summary>
    public class UGTabControl : TabControl
    {
        private bool _displayDisabled;

        public UGTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        [DefaultValue(false)]
        public bool DisplayDisabled
        {
            get { return _displayDisabled; }
            set
            {
                _displayDisabled = value;
                Invalidate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            TabPage page = TabPages[e.Index];
            bool selected = e.Index == SelectedIndex && !_displayDisabled;
            using (Brush back = new SolidBrush(selected ? Colors.ActiveTabColor : Colors.InactiveTabColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }

            Color textColor = _displayDisabled ? SystemColors.GrayText : Colors.FontColor;
            TextRenderer.DrawText(e.Graphics, page.Text, Font, e.Bounds, textColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            base.OnDrawItem(e);
        }
    }
}
