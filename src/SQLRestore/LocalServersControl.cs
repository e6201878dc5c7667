using System;
using System.Windows.Forms;

using WelmeVio.DB;
using WelmeVio.Globalization;

namespace SQLRestore
{
    /// <summary>
    /// The local choice of the first wizard step: the SQL Server instances on this machine, listed
    /// through SqlDb once it is set. Picking one selects the local choice and raises LocalSelected.
    /// </summary>
    public class LocalServersControl : UserControl
    {
        [LocalizedSetting]
        private static string lsLocalRadioButtonText = "Restore a SQL Server on this machine";

        private RadioButton localRadioButton;
        private ListBox serversListBox;
        private ISqlDb sqlDb;

        public event EventHandler LocalSelected;

        public LocalServersControl()
        {
            localRadioButton = new RadioButton();
            serversListBox = new ListBox();
            SuspendLayout();
            localRadioButton.AutoSize = true;
            localRadioButton.Location = new System.Drawing.Point(0, 0);
            localRadioButton.Name = "localRadioButton";
            localRadioButton.Text = lsLocalRadioButtonText;
            localRadioButton.CheckedChanged += localRadioButton_CheckedChanged;
            serversListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            serversListBox.Location = new System.Drawing.Point(20, 25);
            serversListBox.Name = "serversListBox";
            serversListBox.Size = new System.Drawing.Size(Width - 20, Height - 25);
            serversListBox.SelectedIndexChanged += serversListBox_SelectedIndexChanged;
            Controls.Add(localRadioButton);
            Controls.Add(serversListBox);
            Name = "LocalServersControl";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Setting it lists the local instances again; null empties the list.
        /// </summary>
        public ISqlDb SqlDb
        {
            get { return sqlDb; }
            set
            {
                sqlDb = value;
                serversListBox.Items.Clear();
                if (sqlDb == null)
                    return;
                serversListBox.Items.AddRange(sqlDb.GetServers(ServerLocation.Local));
            }
        }

        public bool IsSelected
        {
            get { return localRadioButton.Checked; }
            set { localRadioButton.Checked = value; }
        }

        /// <summary>
        /// The instance picked in the list, or an empty string while none is.
        /// </summary>
        public string SelectedServer
        {
            get { return serversListBox.SelectedItem == null ? "" : serversListBox.SelectedItem.ToString(); }
        }

        public void Deselect()
        {
            localRadioButton.Checked = false;
        }

        private void localRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!localRadioButton.Checked)
                return;
            if (serversListBox.SelectedIndex < 0 && serversListBox.Items.Count > 0)
                serversListBox.SelectedIndex = 0;
            if (LocalSelected != null)
                LocalSelected(this, EventArgs.Empty);
        }

        private void serversListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (serversListBox.SelectedIndex >= 0)
                localRadioButton.Checked = true;
        }
    }
}
