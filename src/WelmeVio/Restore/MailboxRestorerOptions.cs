using System;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Globalization;

namespace WelmeVio.Restore {
    /// <summary>
    /// Panel that edits a MailboxRestorer's Client Access server and the network-only identity
    /// the import runs under, writing each change straight to the restorer.
    /// </summary>
    public class MailboxRestorerOptions : UserControl {
        [TargetedLocalizedSetting("label1", "Text")]
        private static string lsLabel1Text = "Restore options:";
        [TargetedLocalizedSetting("casLabel", "Text")]
        private static string lsCasLabelText = "Client Access server:";
        [TargetedLocalizedSetting("netOnlyLabel", "Text")]
        private static string lsNetOnlyLabelText = "Run the import as (domain, user name, password):";

        private Label label1;
        private Label casLabel;
        private TextBox casTextBox;
        private Label netOnlyLabel;
        private TextBox domainTextBox;
        private TextBox userNameTextBox;
        private TextBox passwordTextBox;
        MailboxRestorer restorer;

        public MailboxRestorerOptions(MailboxRestorer restorer) {
            this.restorer = restorer;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(MailboxRestorerOptions));
            // The restorer's values (from the backup's job) are shown first; the handlers are
            // joined after, so showing them writes nothing back.
            casTextBox.Text = restorer.ClientAccessServerName;
            domainTextBox.Text = restorer.NetOnlyIDDomain;
            userNameTextBox.Text = restorer.NetOnlyIDUserName;
            passwordTextBox.Text = restorer.NetOnlyIDPassword;
            casTextBox.TextChanged += delegate { this.restorer.ClientAccessServerName = casTextBox.Text; };
            domainTextBox.TextChanged += delegate { this.restorer.NetOnlyIDDomain = domainTextBox.Text; };
            userNameTextBox.TextChanged += delegate { this.restorer.NetOnlyIDUserName = userNameTextBox.Text; };
            passwordTextBox.TextChanged += delegate { this.restorer.NetOnlyIDPassword = passwordTextBox.Text; };
        }

        private void InitializeComponent() {
            this.label1 = new Label();
            this.casLabel = new Label();
            this.casTextBox = new TextBox();
            this.netOnlyLabel = new Label();
            this.domainTextBox = new TextBox();
            this.userNameTextBox = new TextBox();
            this.passwordTextBox = new TextBox();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.DarkBlue;
            this.label1.Location = new Point(5, 2);
            this.label1.Name = "label1";
            this.label1.Text = lsLabel1Text;
            this.casLabel.AutoSize = true;
            this.casLabel.Location = new Point(5, 25);
            this.casLabel.Name = "casLabel";
            this.casLabel.Text = lsCasLabelText;
            this.casTextBox.Location = new Point(150, 22);
            this.casTextBox.Name = "casTextBox";
            this.casTextBox.Size = new Size(200, 20);
            this.netOnlyLabel.AutoSize = true;
            this.netOnlyLabel.Location = new Point(5, 50);
            this.netOnlyLabel.Name = "netOnlyLabel";
            this.netOnlyLabel.Text = lsNetOnlyLabelText;
            this.domainTextBox.Location = new Point(5, 70);
            this.domainTextBox.Name = "domainTextBox";
            this.domainTextBox.Size = new Size(110, 20);
            this.userNameTextBox.Location = new Point(120, 70);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new Size(110, 20);
            this.passwordTextBox.Location = new Point(235, 70);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(115, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.Controls.AddRange(new Control[] { label1, casLabel, casTextBox, netOnlyLabel, domainTextBox, userNameTextBox, passwordTextBox });
            this.Name = "MailboxRestorerOptions";
            this.Size = new Size(360, 95);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
