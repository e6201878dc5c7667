using System.Drawing;

namespace WelmeVio.Windows.Design
{
    /// <summary>
    /// The colours the screens share.
    /// </summary>
    public static class StandardColors
    {
        /// <summary>
        /// The shade of every other row of a list, lighter than the light blue of a selected menu
        /// item (214, 227, 245).
        /// </summary>
        public static readonly Color LightLightBlue = Color.FromArgb(235, 242, 251);
    }
}
