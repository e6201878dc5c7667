namespace LordaRio.UI.UserControls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;

    /// <summary>
    /// The banner the main window shows while the product runs as a demo: what the demo leaves
    /// out (App/Strings/UGDemoBanner/Text) and a link that closes it (CloseDemoBanner).
    /// </summary>
    public class UGDemoBanner : UGContainer
    {
        private readonly Label _text;
        private readonly LinkLabel _close;

        public UGDemoBanner()
        {
            _close = new LinkLabel { Dock = DockStyle.Right, AutoSize = true, Name = "CloseLink", LinkColor = Colors.LinkColor };
            _close.LinkClicked += CloseOnLinkClicked;
            _text = new Label { Dock = DockStyle.Fill, Name = "BannerText", TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(_text);
            Controls.Add(_close);
            ControlFiller();
            InitializeStrings();
        }

        private void InitializeStrings()
        {
            if (CommonUtils.IsDesignMode)
            {
                return;
            }

            string text;
            if (ProductManager.ReadResource("App/Strings/UGDemoBanner/Text", out text))
            {
                _text.Text = text;
            }
            if (ProductManager.ReadResource("App/Strings/UGDemoBanner/Close", out text))
            {
                _close.Text = text;
            }
        }

        private void CloseOnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                mPublisher.Notify(UGCommand.CloseDemoBanner, null);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[UGDemoBanner]CloseOnLinkClicked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
