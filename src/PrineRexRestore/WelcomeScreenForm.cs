using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Custom;
using WelmeVio.Globalization;

namespace PrineRexRestore
{
    /// <summary>
    /// The restore console's welcome screen: the brand's welcome image, with a box to not show it
    /// again. Brands without the image have none.
    /// </summary>
    public class WelcomeScreenForm : Form
    {
        private readonly CheckBox neverShowCheckBox = new CheckBox();

        [LocalizedSetting]
        static string lsNeverShow = "Do not show this again";

        public WelcomeScreenForm()
        {
            Image image = CustomBuild.Instance.RestoreConsoleSlpashImage.FromMaybe(null);
            var picture = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Dock = DockStyle.Top };
            neverShowCheckBox.Text = lsNeverShow;
            neverShowCheckBox.Dock = DockStyle.Bottom;
            Controls.Add(picture);
            Controls.Add(neverShowCheckBox);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(image == null ? 300 : image.Width, (image == null ? 0 : image.Height) + 30);
        }

        public static bool WelcomeScreenAvailable
        {
            get { return !CustomBuild.Instance.RestoreConsoleSlpashImage.IsEmpty; }
        }

        public bool NeverShow
        {
            get { return neverShowCheckBox.Checked; }
        }
    }
}
