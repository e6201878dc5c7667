/*
 * Converts a Bitmap into a managed Icon through a native icon handle, and copies an icon or falls
 * back to a default. The handle from GetHicon is wrapped, cloned, then released with user32
 * DestroyIcon, but only on Win32NT platforms.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public class IconEx
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);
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
                // Icon.FromHandle does not take ownership of this native handle, so the finally
                // block destroys it.
                IntPtr hIcon = bmp.GetHicon();
                try
                {
                    using (Icon tmp = Icon.FromHandle(hIcon))
                    {
                        // The clone stays valid after tmp is disposed and the handle destroyed.
                        return (Icon)tmp.Clone();
                    }
                }
                finally
                {
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        DestroyIcon(hIcon);
                    }
                }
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
