/*
 * A settings page for picking one SQL Server and the databases on it. On load it lists servers
 * found by sqlDb.GetServers on a background worker, while a progress popup shows and the control
 * is disabled. Connect runs MSSQLAuthentication against the typed or chosen name. On success it
 * keeps the authenticated server, fills the database list with every entry checked, records the
 * connected text and enables the database panel. Choosing another server from the list empties and
 * disables that panel again. ValidateMe requires a connected server whose name still matches the
 * box, and SaveSettings writes the checked databases, instance name and auth into the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Software;
using WelmeVio.Preferences;
using WelmeVio.Logging;
using Timer = System.Windows.Forms.Timer;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.IO.SQLPicker
{
    /// <summary>
    /// Summary description for SQLAddServerControl.
    /// </summary>
    [SettingContext("Content for the add sql server popup, used from the sql server selections page when editing a job", "JS_sql_sqlset.jpg")]
    public class SQLAddServerControl : SettingContainer
    {
        /// <summary>
        /// Each attribute names a child control and the property its string targets, matching the
        /// control names set in InitializeComponent, and is applied by LocalizeControl in the
        /// constructor.
        /// </summary>
        [TargetedLocalizedSetting("serverLabel", "Text")]
        protected static string lsServerLabelText = "Server:";
        [TargetedLocalizedSetting("databasesLabel", "Text")]
        protected static string lsDatabasesLabelText = "Databases:";
        [TargetedLocalizedSetting("databasesSelectAllCheckBox", "Text")]
        protected static string lsDatabasesSelectAllCheckBoxText = "Select all";
        [TargetedLocalizedSetting("serverAuthenticateButton", "Text")]
        protected static string lsServerAuthenticateButtonText = "Connect";
        [TargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "(new databases will also be selected)";
        [LocalizedSetting] public static string lsOptionsTitle = "SQL Server Selections";
        [LocalizedSetting] static string lsServerFieldBlank = "Type in a Server name or select one from the list";
        [LocalizedSetting] static string lsNoConnect = "A server must be connected by clicking the connect button before it can be added";
        [LocalizedSetting] static string lsAutodetectPopup = "Autodetecting your SQL Servers";
        [LocalizedSetting] static string lsDefault = "<Enter a server or select one from the list>";

        private System.Windows.Forms.ComboBox serverComboBox;
        private System.Windows.Forms.Label serverLabel;
        private System.Windows.Forms.Label databasesLabel;
        private System.Windows.Forms.CheckBox databasesSelectAllCheckBox;
        private System.Windows.Forms.CheckedListBox databasesCheckedListBox;
        /// <summary>
        /// Created in the constructor; used both to enumerate servers and to build server objects
        /// from a name and an auth.
        /// </summary>
        private ISqlDb sqlDb;
        /// <summary>
        /// Set only by a successful Connect; EnumerateDatabases and SaveSettings read it, so it is
        /// null until then.
        /// </summary>
        private ISqlServer sqlServer;
        private CortexButton serverAuthenticateButton;
        private SQLServerSelection selection;
        private Timer startDetect = new Timer();
        /// <summary>
        /// Holds the form's accept button while the server box has focus, so Leave can put it back.
        /// </summary>
        IButtonControl normalAcceptButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel databasesPanel;
        /// <summary>
        /// Set true on the first successful Connect and not reset anywhere in this control.
        /// </summary>
        private bool authOK;
        /// <summary>
        /// Box text at the last successful Connect; ValidateMe compares against it to catch text
        /// typed after connecting.
        /// </summary>
        private string connectedServerText;
        private ProgressPopup popup;

        private System.ComponentModel.IContainer components = null;

        static SQLAddServerControl()
        {
            LocalizedSettings.Load(typeof(SQLAddServerControl));
        }

        public SQLAddServerControl():base()
        {
            // Result returns this same object, and SaveMe writes into it.
            selection = new MSSQLServerSelection();
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SQLAddServerControl));
            sqlDb = (ISqlDb)new MSSqlDb();
            // Placeholder text; ValidateMe treats it the same as an empty box.
            serverComboBox.Text = lsDefault;
        }

        #region settings properties

        /// <summary>
        /// Gets the server selection
        /// </summary>
        public SQLServerSelection Result
        {
            get
            {
                return this.selection;
            }
        }

        /// <summary>
        /// Signals that authenitcation was successful
        /// </summary>
        public bool AuthOK { get { return authOK; } }

        #endregion

        public void SaveSettings(SQLServerSelection selection)
        {
            // While autodetect runs the control is disabled, so a save in that window writes
            // nothing.
            if(!this.Enabled)
                return;

            // get all the selected databases
            ArrayList selected = new ArrayList();
            // Walks the list once, putting every name into all and checked names into selected;
            // for items A, B and C with only B checked, selected is {B} and all is {A, B, C}. The
            // string[] casts rely on every item being a string, as SetDatabaseLists adds them.
            ArrayList all = new ArrayList(this.databasesCheckedListBox.Items.Count);
            for(int i = 0; i < this.databasesCheckedListBox.Items.Count; i++)
            {
                if(this.databasesCheckedListBox.GetItemChecked(i))
                    selected.Add(this.databasesCheckedListBox.Items[i]);
                all.Add(this.databasesCheckedListBox.Items[i]);
            }

            selection.DesignTimeUpdateSelections(this.databasesSelectAllCheckBox.Checked,
                (string[])selected.ToArray(typeof(string)),
                (string[])all.ToArray(typeof(string)),
                true);

            // Relies on sqlServer having been set by a successful Connect.
            selection.InstanceName = sqlServer.Server;
            // Add in auth stuff
            selection.ChangeAuth(sqlServer.Auth);
        }

        public override void SaveMe()
        {
            SaveSettings(selection);
            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            disableBypass = true;

            bool ok = true;
            // Both checks run, so a blank box that was never connected adds two messages in one
            // pass.
            if ((serverComboBox.Text == string.Empty) || (serverComboBox.Text == lsDefault))
            {
                disableBypass = true;
                errorStringList.Add(lsServerFieldBlank);
                ok = false;
            }

            // The panel is enabled only after a successful Connect and disabled again when a
            // different server is picked from the list; the box must still show the connected name.
            if (!databasesPanel.Enabled || serverComboBox.Text != connectedServerText)
            {
                disableBypass = true;
                errorStringList.Add(lsNoConnect);
                ok = false;
            }

            // Because of the short-circuit, base validation runs only when both local checks pass.
            return ok && base.ValidateMe (errorStringList, ref abortValidation, ref disableBypass);
        }

        public string SelectedServer
        {
            get
            {
                // Prefers the selected list item and falls back to the typed text when no item is
                // selected.
                if (serverComboBox.SelectedItem != null)
                    return serverComboBox.SelectedItem.ToString();
                else
                    return serverComboBox.Text;
            }
        }

        private void SetServerList()
        {
            // In the designer or support mode there is no autodetect; the list stays empty and the
            // control stays enabled.
            if(this.InDesigner)
                return;

            if (BasicPreferences.SupportMode)
                return;

            serverComboBox.Items.Clear();
            this.HasChanged = true;
            // Stays disabled until RunWorkerCompleted re-enables it, which also makes SaveSettings
            // return early meanwhile.
            this.Enabled = false;
            this.popup = new ProgressPopup(lsAutodetectPopup);
            popup.TopMost = true;
            popup.WaitInMilliseconds = 1000;
            popup.Display(this);

            BackgroundWorker wkr = new BackgroundWorker();
            wkr.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            wkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
            // GetServers runs off the UI thread; when the worker is started from the UI thread,
            // RunWorkerCompleted is raised back on it, so the combo box and popup are touched only
            // there.
            wkr.RunWorkerAsync();
        }

        #region background worker

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from GetServers arrives here as e.Error and is logged; the list stays
            // empty, but the popup is still closed and the control re-enabled.
            if (e.Error != null)
            {
                EventLog.LogError(ErrorLevel.Low, base.Name, "SQLAddServerControl", "Failed to get SQL servers", e.Error);
            }
            else if (!e.Cancelled)
            {
                serverComboBox.Items.AddRange((string[])e.Result);
            }
            if (popup != null)
            {
                popup.UnDisplay();
                popup.Close();
                popup = null;
            }
            this.Enabled = true;
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = sqlDb.GetServers();
        }

        #endregion

        /// <summary>
        /// If server name changes, ask for new credentials
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serverComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Picking another list item drops the previous connection: the databases are cleared,
            // select-all is reset to checked, and the panel is disabled so ValidateMe rejects
            // until Connect is pressed again. Typed edits don't raise this event; the
            // connectedServerText check in ValidateMe catches those.
            this.databasesCheckedListBox.Items.Clear();
            this.databasesSelectAllCheckBox.Checked = true;
            this.databasesPanel.Enabled = false;
            this.HasChanged = true;
        }

        private void SetDatabaseLists(string server)
        {
            this.databasesCheckedListBox.Items.Clear();

            // The names come from the sqlServer set by Connect, fetched with the shared timeout,
            // and every name starts checked.
            object[] databases = EnumerateDatabases(server);
            this.databasesCheckedListBox.Items.AddRange(databases);

            this.SetCheckedState(this.databasesCheckedListBox, CheckState.Checked);
        }
      
        private void SetCheckedState(CheckedListBox checkedListBox, CheckState checkState)
        {
            for(int i = 0; i<checkedListBox.Items.Count; i++)
            {
                checkedListBox.SetItemCheckState(i, checkState);
            }
        }

        private string[] EnumerateDatabases(string server)
        {
            return sqlServer.GetDatabases(MSSqlServer.SQLTimeoutInSeconds);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serverComboBox = new System.Windows.Forms.ComboBox();
            this.serverLabel = new System.Windows.Forms.Label();
            this.databasesLabel = new System.Windows.Forms.Label();
            this.databasesSelectAllCheckBox = new System.Windows.Forms.CheckBox();
            this.databasesCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.serverAuthenticateButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.label1 = new System.Windows.Forms.Label();
            this.databasesPanel = new System.Windows.Forms.Panel();
            this.databasesPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // serverComboBox
            // 
            this.serverComboBox.FormattingEnabled = true;
            this.serverComboBox.Location = new System.Drawing.Point(105, 15);
            this.serverComboBox.Name = "serverComboBox";
            this.serverComboBox.Size = new System.Drawing.Size(250, 21);
            this.serverComboBox.TabIndex = 1;
            this.serverComboBox.Leave += new System.EventHandler(this.serverComboBox_Leave);
            this.serverComboBox.SelectionChangeCommitted += new System.EventHandler(this.serverComboBox_SelectionChangeCommitted);
            this.serverComboBox.Enter += new System.EventHandler(this.serverComboBox_Enter);
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serverLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.serverLabel.Location = new System.Drawing.Point(20, 19);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(43, 13);
            this.serverLabel.TabIndex = 0;
            this.serverLabel.Text = "Server:";
            // 
            // databasesLabel
            // 
            this.databasesLabel.AutoSize = true;
            this.databasesLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.databasesLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.databasesLabel.Location = new System.Drawing.Point(14, 9);
            this.databasesLabel.Name = "databasesLabel";
            this.databasesLabel.Size = new System.Drawing.Size(62, 13);
            this.databasesLabel.TabIndex = 3;
            this.databasesLabel.Text = "Databases:";
            // 
            // databasesSelectAllCheckBox
            // 
            this.databasesSelectAllCheckBox.AutoSize = true;
            this.databasesSelectAllCheckBox.Checked = true;
            this.databasesSelectAllCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.databasesSelectAllCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.databasesSelectAllCheckBox.Location = new System.Drawing.Point(105, 8);
            this.databasesSelectAllCheckBox.Name = "databasesSelectAllCheckBox";
            this.databasesSelectAllCheckBox.Size = new System.Drawing.Size(68, 17);
            this.databasesSelectAllCheckBox.TabIndex = 5;
            this.databasesSelectAllCheckBox.Text = "Select all";
            this.databasesSelectAllCheckBox.UseVisualStyleBackColor = true;
            this.databasesSelectAllCheckBox.CheckedChanged += new System.EventHandler(this.selectAllCheckBox_CheckedChanged);
            // 
            // databasesCheckedListBox
            // 
            this.databasesCheckedListBox.CheckOnClick = true;
            this.databasesCheckedListBox.FormattingEnabled = true;
            this.databasesCheckedListBox.Location = new System.Drawing.Point(102, 30);
            this.databasesCheckedListBox.Name = "databasesCheckedListBox";
            this.databasesCheckedListBox.Size = new System.Drawing.Size(342, 139);
            this.databasesCheckedListBox.TabIndex = 4;
            // 
            // serverAuthenticateButton
            // 
            this.serverAuthenticateButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.serverAuthenticateButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.serverAuthenticateButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.serverAuthenticateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serverAuthenticateButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.serverAuthenticateButton.Location = new System.Drawing.Point(360, 14);
            this.serverAuthenticateButton.Name = "serverAuthenticateButton";
            this.serverAuthenticateButton.Size = new System.Drawing.Size(90, 23);
            this.serverAuthenticateButton.TabIndex = 2;
            this.serverAuthenticateButton.Text = "Connect";
            this.serverAuthenticateButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.serverAuthenticateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.serverAuthenticateButton.UseVisualStyleBackColor = true;
            this.serverAuthenticateButton.Click += new System.EventHandler(this.authenticateButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(210, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(185, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "(new databases will also be selected)";
            // 
            // databasesPanel
            // 
            this.databasesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.databasesPanel.Controls.Add(this.label1);
            this.databasesPanel.Controls.Add(this.databasesCheckedListBox);
            this.databasesPanel.Controls.Add(this.databasesSelectAllCheckBox);
            this.databasesPanel.Controls.Add(this.databasesLabel);
            this.databasesPanel.Enabled = false;
            this.databasesPanel.Location = new System.Drawing.Point(3, 44);
            this.databasesPanel.Name = "databasesPanel";
            this.databasesPanel.Size = new System.Drawing.Size(461, 183);
            this.databasesPanel.TabIndex = 7;
            // 
            // SQLAddServerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.Controls.Add(this.databasesPanel);
            this.Controls.Add(this.serverAuthenticateButton);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.serverComboBox);
            this.Name = "SQLAddServerControl";
            this.Size = new System.Drawing.Size(467, 230);
            this.Load += new System.EventHandler(this.SQLAddServerControl_Load);
            this.databasesPanel.ResumeLayout(false);
            this.databasesPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Checks or unchecks every listed item at once; ticking single items afterwards does not
        /// change this box.
        /// </summary>
        private void selectAllCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (databasesSelectAllCheckBox.Checked)
            {
                this.SetCheckedState(this.databasesCheckedListBox, CheckState.Checked);
            }
            else
            {
                this.SetCheckedState(this.databasesCheckedListBox, CheckState.Unchecked);
            }
            this.HasChanged = true;
        }

        /// <summary>
        /// Authenticates the username and password needed to logon to the sql server
        /// </summary>
        private void authenticateButton_Click(object sender, System.EventArgs e)
        {
            // A fresh attempt's Auth is an empty basic auth, so the server object passed to
            // ShowDialog carries blank credentials and the form opens with empty user name and
            // password fields.
            MSSQLAuthentication attempt = new MSSQLAuthentication();
            if(attempt.ShowDialog(sqlDb.GetServer(SelectedServer, attempt.Auth), this) == DialogResult.OK)
            {
                authOK = true;
                // Rebuilds the server with the auth that passed the connection test; SaveSettings
                // later reads this object's Server and Auth.
                sqlServer = sqlDb.GetServer(this.SelectedServer, attempt.Auth);
                SetDatabaseLists(this.SelectedServer);
                // Recorded after the database list is filled, for the name check in ValidateMe.
                connectedServerText = serverComboBox.Text;
                databasesPanel.Enabled = true;
            }
        }

        private void SQLAddServerControl_Load(object sender, System.EventArgs e)
        {
            SetServerList();
        }

        private void serverComboBox_Enter(object sender, System.EventArgs e)
        {
            Form frm = this.FindForm();
            normalAcceptButton = frm.AcceptButton;
            // While the server box has focus, pressing Enter runs Connect instead of the form's
            // own accept button.
            frm.AcceptButton = (IButtonControl)this.serverAuthenticateButton;
        }

        private void serverComboBox_Leave(object sender, System.EventArgs e)
        {
            Form frm = this.FindForm();
            // Leave can fire after the control is removed from its form, hence the null check.
            if(frm != null)
                frm.AcceptButton = this.normalAcceptButton;
        }
    }
}
