using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Lazarus.LazarusEngine.Properties;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    /// <summary>
    /// Shows a scheme as a picture: one medium kept at the destination, unless the scheme sets the
    /// picture of rotated media.
    /// </summary>
    public class ViewGraphicBackupSchemeExplanation : UserControl
    {
        public ViewGraphicBackupSchemeExplanation()
        {
            BackgroundImage = Resources.KaminoSingleMediumScheme;
            BackgroundImageLayout = ImageLayout.Zoom;
            Size = new Size(400, 240);
        }
    }
}
