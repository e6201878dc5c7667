using System;
using System.Drawing;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public class IconEx
    {
        /// <summary>
        /// Only Bitmap images convert; anything else returns null.
        /// </summary>
        public static Icon GetIconFromImage(Image image)
        {
            Bitmap bmp = image as Bitmap;
            if (bmp == null)
            {
                return null;
            }

            lock (bmp)
            {
                return Icon.FromHandle(bmp.GetHicon());
            }
        }
        public static Icon GetNewIconOrDefault(Icon icon, Icon defIcon)
        {
            if (icon != null)
            {
                // Returns a copy at the same size. The default icon is returned as is.
                return new Icon(icon, icon.Size);
            }
            return defIcon;
        }
    }
}
