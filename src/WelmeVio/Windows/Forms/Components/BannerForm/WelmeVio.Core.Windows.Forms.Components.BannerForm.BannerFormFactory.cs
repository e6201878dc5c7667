/*
 * Builds a message-style BannerForm that shows text in a label, optionally preceded by an icon,
 * inside a table layout that fills an auto-growing panel. The caller's width and height become
 * both the starting and the minimum form size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components.BannerForm
{
    public class BannerFormFactory
    {
        public static BannerForm CreateBannerForm(String text, Image icon = null, String title = "", BannerFormType buttonSelection = BannerFormType.Ok, Int32 width = 400, Int32 height = 200)
        {
            var label = new LabelWithVerticalAutosize { Text = text, Padding = new Padding(15,10,15,0), Dock = DockStyle.Fill, Autoresize = true, TextAlign = ContentAlignment.MiddleLeft };
            var display = new TableLayoutPanel { ColumnCount = 2, RowCount = 1, Dock = DockStyle.Fill };
            display.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The default column style sizes to its content; with an icon this column holds the
            // picture box and the label moves to the second column.
            display.ColumnStyles.Add(new ColumnStyle());

            if (icon != null)
            {
                var pb = new PictureBox { Anchor = AnchorStyles.None, Image = icon, SizeMode = PictureBoxSizeMode.AutoSize, Padding = new Padding(15, 10, 0, 10) };
                display.ColumnStyles.Add(new ColumnStyle());
                display.Controls.Add(pb, 0, 0);
                display.Controls.Add(label, 1, 0);
            }
            else
                display.Controls.Add(label, 0, 0);

            var panel = new Panel { Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowOnly };
            panel.Controls.Add(display);

            // GrowOnly autosize with the minimum set to the requested size lets long text enlarge
            // the form but never shrink it below width by height.
            var messageForm = new BannerForm(panel, buttonSelection, "", "") { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowSmallTitlePanel = true, Size = new Size(width, height), MinimumSize = new Size(width, height), AutoSizeMode = AutoSizeMode.GrowOnly, AutoSize = true };
            if (!String.IsNullOrEmpty(title))
                messageForm.Title = title;

            return messageForm;
        }
    }
}
