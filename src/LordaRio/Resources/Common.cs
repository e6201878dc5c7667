using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    /// <summary>
    /// Interface settings other than colours, read from the product resource settings like Colors.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The font size of the forms; the Windows Forms default when none (or no number) is set.
        /// </summary>
        public static float FontSize
        {
            get
            {
                string sSize;
                float size;
                if (!CommonUtils.IsDesignMode && ProductManager.ReadResource("Options/Customization/FontSize", out sSize)
                    && float.TryParse(sSize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size) && size > 0)
                {
                    return size;
                }
                return 8.25f;
            }
        }
    }
}
