using System.Drawing;
using System.Drawing.Drawing2D;
using WelmeVio.BA.EBS;

namespace LordaRio.Resources
{
    /// <summary>
    /// The pictures of the main window's panels, drawn: the messages panel's close cross (grey, and
    /// black under the mouse) and the destination's item list button.
    /// </summary>
    public static class Images
    {
        public static Icon CrossGrey
        {
            get { return Cross(Color.Gray); }
        }

        public static Icon CrossBlack
        {
            get { return Cross(Color.Black); }
        }

        /// <summary>
        /// Four lines of a list, each with its bullet, on a 32 pixel square.
        /// </summary>
        public static Image List
        {
            get
            {
                Bitmap bitmap = new Bitmap(32, 32);
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(Colors.FontColor, 2))
                using (Brush brush = new SolidBrush(Colors.FontColor))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int y = 7 + i * 6;
                        g.FillRectangle(brush, 5, y - 1, 3, 3);
                        g.DrawLine(pen, 11, y, 27, y);
                    }
                }
                return bitmap;
            }
        }

        private static Icon Cross(Color color)
        {
            using (Bitmap bitmap = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(color, 2))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawLine(pen, 1, 1, 8, 8);
                    g.DrawLine(pen, 1, 8, 8, 1);
                }
                return IconEx.GetIconFromImage(bitmap);
            }
        }
    }
}
