/*
 * Builds, without showing, a small fixed dialog titled with the product name, with the given text
 * above an endlessly animating progress bar; the caller shows and closes it.
 */
using System.Windows.Forms;
using System.Drawing;
using WelmeVio.Software;

namespace WelmeVio.Windows.Forms.Components
{
    /// <summary>Contains set of user interface related methods.</summary>
    public static class BusyPopup
    {
        /// <summary>Creates busy popup form.</summary>
        /// <param name="busyText">Text in the popup form.</param>
        /// <returns>A new busy popup form.</returns>
        public static Form CreateBusyPopup(string busyText)
        {
            // With ControlBox off the title bar has no close button, so only the caller's code can
            // dismiss the popup.
            Form popup = new Form() {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                Width = 350,
                Height = 100,
                Text = Software.Software.Instance.ProductName,
                ControlBox = false,
                ShowInTaskbar = false
            };
            Label textLabel = new Label() {
                Text = busyText,
                Dock = DockStyle.Top,
                TextAlign = ContentAlignment.MiddleCenter,
                Height = 30
            };
            ProgressBar progress = new ProgressBar() {
                Style = ProgressBarStyle.Marquee,
                Dock = DockStyle.Fill,
                MarqueeAnimationSpeed = 30
            };
            // The progress bar is added before the label because WinForms docks later-added
            // controls first; this lets the top-docked label claim its 30 pixels and Fill take the
            // rest.
            popup.Controls.Add(progress);
            popup.Controls.Add(textLabel);
            return popup;
        }
    }
}
