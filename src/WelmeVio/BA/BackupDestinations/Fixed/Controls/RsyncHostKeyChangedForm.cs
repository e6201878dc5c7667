using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    /// <summary>
    /// Tells that the host's ssh key is no longer the one remembered in known_hosts, and on OK
    /// removes the remembered key of that host, so the next connection accepts the new one.
    /// </summary>
    public class RsyncHostKeyChangedForm : BannerForm
    {
        #region Localized Settings

        [TargetedLocalizedSettingAttribute(new string[] { "Title" })]
        private static string lsTitle = "The host key has changed";
        [TargetedLocalizedSettingAttribute(new string[] { "Text" })]
        private static string lsText = "PrineRex - Rsync";
        [TargetedLocalizedSettingAttribute(new string[] { "OKButtonText" })]
        private static string lsOKButtonText = "&Remove key";
        [LocalizedSetting]
        private static string lsMessage = "The identification of host {0} has changed since it was last used. This happens when the host was reinstalled, or when another machine answers in its place.\r\n\r\nRemove the remembered key of {0} and trust the key the host gives now?";

        #endregion Localized Settings

        private readonly string knownHostsFilePath;
        private readonly string hostName;
        private Label messageLabel;
        private bool keyDeleted;

        public RsyncHostKeyChangedForm(string knownHostsFilePath, string hostName)
        {
            this.knownHostsFilePath = knownHostsFilePath;
            this.hostName = hostName;

            this.messageLabel = new Label();
            this.messageLabel.Location = new System.Drawing.Point(15, 45);
            this.messageLabel.Size = new System.Drawing.Size(380, 110);
            this.messageLabel.Text = string.Format(lsMessage, hostName);
            this.ButtonSelection = BannerFormType.Ok_Cancel;
            this.ClientSize = new System.Drawing.Size(410, 221);
            this.Controls.Add(this.messageLabel);
            this.Controls.SetChildIndex(this.messageLabel, 0);
            this.ShowSmallTitlePanel = true;
            this.ShowSmallTitleSeparator = true;
            this.Title = lsTitle;
            this.Text = lsText;
            this.OKButtonText = lsOKButtonText;
            this.OnButtonClicked += new BannerForm.ButtonClickedEventHandler(this.RsyncHostKeyChangedForm_OnButtonClicked);
        }

        /// <summary>
        /// True once the host's remembered key has been taken out of known_hosts.
        /// </summary>
        public bool KeyDeleted
        {
            get { return keyDeleted; }
        }

        private void RsyncHostKeyChangedForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked != BannerFormType.Ok || keyDeleted)
                return;
            if (File.Exists(knownHostsFilePath))
            {
                // A known_hosts line starts with the host names it is for, comma separated; a
                // host on another port is written [host]:port.
                var lines = File.ReadAllLines(knownHostsFilePath);
                var kept = lines.Where(line => !line.Split(' ')[0].Split(',')
                    .Any(name => name == hostName || name.StartsWith("[" + hostName + "]:"))).ToArray();
                File.WriteAllLines(knownHostsFilePath, kept);
            }
            keyDeleted = true;
        }
    }
}
