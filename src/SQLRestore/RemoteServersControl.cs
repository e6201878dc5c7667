using System;
using System.Windows.Forms;

using WelmeVio.DB;
using WelmeVio.Globalization;

namespace SQLRestore
{
    /// <summary>
    /// The remote choice of the first wizard step: the name of a SQL Server on another machine,
    /// typed by the user. Typing a name or checking the choice raises RemoteSelected.
    /// </summary>
    public class RemoteServersControl : UserControl
    {
        [LocalizedSetting]
        private static string lsRemoteRadioButtonText = "Restore a SQL Server on another machine";
        [LocalizedSetting]
        private static string lsServerNameLabelText = "Server name (MACHINE\\INSTANCE):";

        private RadioButton remoteRadioButton;
        private Label serverNameLabel;
        private TextBox serverNameTextBox;

        public event EventHandler RemoteSelected;

        public RemoteServersControl()
        {
            remoteRadioButton = new RadioButton();
            serverNameLabel = new Label();
            serverNameTextBox = new TextBox();
            SuspendLayout();
            remoteRadioButton.AutoSize = true;
            remoteRadioButton.Location = new System.Drawing.Point(0, 0);
            remoteRadioButton.Name = "remoteRadioButton";
            remoteRadioButton.Text = lsRemoteRadioButtonText;
            remoteRadioButton.CheckedChanged += remoteRadioButton_CheckedChanged;
            serverNameLabel.AutoSize = true;
            serverNameLabel.Location = new System.Drawing.Point(20, 30);
            serverNameLabel.Name = "serverNameLabel";
            serverNameLabel.Text = lsServerNameLabelText;
            serverNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            serverNameTextBox.Location = new System.Drawing.Point(20, 50);
            serverNameTextBox.Name = "serverNameTextBox";
            serverNameTextBox.Size = new System.Drawing.Size(Width - 20, 20);
            serverNameTextBox.TextChanged += serverNameTextBox_TextChanged;
            Controls.Add(remoteRadioButton);
            Controls.Add(serverNameLabel);
            Controls.Add(serverNameTextBox);
            Name = "RemoteServersControl";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The connection helper the wizard shares; a remote name is tested through it when the
        /// step authenticates, not here.
        /// </summary>
        public ISqlDb SqlDb { get; set; }

        public bool IsSelected
        {
            get { return remoteRadioButton.Checked; }
            set { remoteRadioButton.Checked = value; }
        }

        public string SelectedServer
        {
            get { return serverNameTextBox.Text.Trim(); }
        }

        public void Deselect()
        {
            remoteRadioButton.Checked = false;
        }

        private void remoteRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (remoteRadioButton.Checked && RemoteSelected != null)
                RemoteSelected(this, EventArgs.Empty);
        }

        private void serverNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (serverNameTextBox.Text.Trim().Length > 0)
                remoteRadioButton.Checked = true;
        }
    }
}
