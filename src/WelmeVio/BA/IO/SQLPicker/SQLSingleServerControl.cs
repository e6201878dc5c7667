/*
 * A WinForms settings control for one SQL Server entry on a selection page. The title checkbox
 * includes or excludes the server, the key icon opens an authentication dialog, the delete icon
 * raises RemoveMe, and a panel lists one checkbox per database beside a select-all option. LoadMe
 * fills the controls from a SQLServerSelection, shows the remembered databases, then compares them
 * with the live server list on a background delegate. SaveMe writes the checkbox states back.
 * Background work reaches the UI through Invoke-marshalling helpers, and the noChange flag keeps
 * list rebuilds from counting as user edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Globalization;
using WelmeVio.Patches;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Properties;
using WelmeVio.DB.MSSql;
using WelmeVio.DB;

namespace WelmeVio.BA.IO.SQLPicker
{
    [SettingContext("Options for a selected SQL Server on the SQL Servers selection page", "JS_sql.jpg")]
    public sealed class SQLSingleServerControl : AutosizingSettingContainer
    {
        /// <summary>
        /// Locked only around the background rebuild of the database list in
        /// CheckDatabasesWithServer.
        /// </summary>
        private object lockMe = new object();
        /// <summary>
        /// True while the background check rebuilds the checkboxes, so database_CheckedChanged does
        /// not set HasChanged for boxes re-checked from the saved inclusions.
        /// </summary>
        private bool noChange;
        private System.Windows.Forms.PictureBox authenticationPictureBox;
        private System.Windows.Forms.CheckBox selectAllCheckBox;
        /// <summary>
        /// Dereferenced without null checks by LoadMe, SaveMe and the refresh code, so it must be
        /// set through the constructor or ServerSelection before they run.
        /// </summary>
        private SQLServerSelection serverSelection;
        private WelmeVio.Windows.Forms.Components.FlowSettingContainer databasePanel;
        private System.Windows.Forms.Panel databaseLeftSpacerPanel;
        private WelmeVio.Windows.Forms.Components.Separator databaseSeparator;
        private WelmeVio.Windows.Forms.Components.AutosizingSettingContainer leftTopTitlePanel;
        private System.Windows.Forms.CheckBox serverSelectCheckBox;
        private System.Windows.Forms.Panel rightDeletePanel;
        private System.Windows.Forms.PictureBox deletePictureBox1;
        private System.Windows.Forms.FlowLayoutPanel selectAllPanel;
        private System.Windows.Forms.Label selectAllLabel;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLSingleServerControl"/> class.
        /// </summary>
        public SQLSingleServerControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SQLSingleServerControl));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLSingleServerControl"/> class.
        /// </summary>
        /// <param name="es">The es.</param>
        public SQLSingleServerControl(SQLServerSelection es)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named child controls exist when localization
            // is applied.
            LocalizedSettings.LocalizeControl(this, typeof(SQLSingleServerControl));
            serverSelection = es;
        }


        /// <summary>
        /// InitializeComponent here? Ok, in this case, yes please!
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLSingleServerControl));
            this.databasePanel = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.selectAllPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.selectAllCheckBox = new System.Windows.Forms.CheckBox();
            this.selectAllLabel = new System.Windows.Forms.Label();
            this.databaseLeftSpacerPanel = new System.Windows.Forms.Panel();
            this.databaseSeparator = new WelmeVio.Windows.Forms.Components.Separator();
            this.leftTopTitlePanel = new WelmeVio.Windows.Forms.Components.AutosizingSettingContainer();
            this.serverSelectCheckBox = new System.Windows.Forms.CheckBox();
            this.authenticationPictureBox = new System.Windows.Forms.PictureBox();
            this.deletePictureBox1 = new System.Windows.Forms.PictureBox();
            this.rightDeletePanel = new System.Windows.Forms.Panel();
            this.selectAllPanel.SuspendLayout();
            this.leftTopTitlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.authenticationPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deletePictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // databasePanel
            // 
            this.databasePanel.AllowAutoResize = true;
            this.databasePanel.AlternateBackColor = System.Drawing.Color.Lavender;
            this.databasePanel.AlternateBackColorActive = false;
            this.databasePanel.BackColor = System.Drawing.Color.White;
            this.databasePanel.Comparer = null;
            this.databasePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.databasePanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.databasePanel.Location = new System.Drawing.Point(31, 58);
            this.databasePanel.Margin = new System.Windows.Forms.Padding(0);
            this.databasePanel.MinSize = 0;
            this.databasePanel.Name = "databasePanel";
            this.databasePanel.NormalBackColor = System.Drawing.Color.White;
            this.databasePanel.ResizeMargin = 0;
            this.databasePanel.ScrollLocked = false;
            this.databasePanel.Size = new System.Drawing.Size(505, 0);
            this.databasePanel.TabIndex = 3;
            // 
            // selectAllPanel
            // 
            this.selectAllPanel.Controls.Add(this.selectAllCheckBox);
            this.selectAllPanel.Controls.Add(this.selectAllLabel);
            this.selectAllPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectAllPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectAllPanel.Location = new System.Drawing.Point(31, 32);
            this.selectAllPanel.Name = "selectAllPanel";
            this.selectAllPanel.Size = new System.Drawing.Size(505, 26);
            this.selectAllPanel.TabIndex = 1;
            // 
            // selectAllCheckBox
            // 
            this.selectAllCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.selectAllCheckBox.AutoSize = true;
            this.selectAllCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectAllCheckBox.Location = new System.Drawing.Point(3, 3);
            this.selectAllCheckBox.Name = "selectAllCheckBox";
            this.selectAllCheckBox.Size = new System.Drawing.Size(139, 17);
            this.selectAllCheckBox.TabIndex = 0;
            this.selectAllCheckBox.Text = "Select all databases";
            this.selectAllCheckBox.UseVisualStyleBackColor = true;
            this.selectAllCheckBox.CheckedChanged += new System.EventHandler(this.selectAllCheckBox_CheckedChanged);
            // 
            // selectAllLabel
            // 
            this.selectAllLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.selectAllLabel.AutoSize = true;
            this.selectAllLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectAllLabel.Location = new System.Drawing.Point(148, 5);
            this.selectAllLabel.Name = "selectAllLabel";
            this.selectAllLabel.Size = new System.Drawing.Size(187, 13);
            this.selectAllLabel.TabIndex = 10;
            this.selectAllLabel.Text = " (new databases will also be included)";
            // 
            // databaseLeftSpacerPanel
            // 
            this.databaseLeftSpacerPanel.BackColor = System.Drawing.Color.White;
            this.databaseLeftSpacerPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.databaseLeftSpacerPanel.Location = new System.Drawing.Point(0, 32);
            this.databaseLeftSpacerPanel.Name = "databaseLeftSpacerPanel";
            this.databaseLeftSpacerPanel.Size = new System.Drawing.Size(31, 36);
            this.databaseLeftSpacerPanel.TabIndex = 3;
            // 
            // databaseSeparator
            // 
            this.databaseSeparator.BackColor = System.Drawing.Color.Transparent;
            this.databaseSeparator.DarkColor = System.Drawing.Color.White;
            this.databaseSeparator.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.databaseSeparator.Enabled = false;
            this.databaseSeparator.LeftSpacing = 31;
            this.databaseSeparator.LightColor = System.Drawing.Color.LightGray;
            this.databaseSeparator.Location = new System.Drawing.Point(0, 30);
            this.databaseSeparator.MaximumSize = new System.Drawing.Size(0, 2);
            this.databaseSeparator.MinimumSize = new System.Drawing.Size(0, 2);
            this.databaseSeparator.Name = "databaseSeparator";
            this.databaseSeparator.RightSpacing = 7;
            this.databaseSeparator.Size = new System.Drawing.Size(563, 2);
            this.databaseSeparator.SWidth = 563;
            this.databaseSeparator.TabIndex = 1;
            // 
            // leftTopTitlePanel
            // 
            this.leftTopTitlePanel.AllowAutoResize = false;
            this.leftTopTitlePanel.BackColor = System.Drawing.Color.White;
            this.leftTopTitlePanel.Controls.Add(this.serverSelectCheckBox);
            this.leftTopTitlePanel.Controls.Add(this.authenticationPictureBox);
            this.leftTopTitlePanel.Controls.Add(this.deletePictureBox1);
            this.leftTopTitlePanel.Controls.Add(this.databaseSeparator);
            this.leftTopTitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.leftTopTitlePanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.leftTopTitlePanel.Location = new System.Drawing.Point(0, 0);
            this.leftTopTitlePanel.MinSize = 31;
            this.leftTopTitlePanel.Name = "leftTopTitlePanel";
            this.leftTopTitlePanel.ResizeMargin = 0;
            this.leftTopTitlePanel.ScrollLocked = false;
            this.leftTopTitlePanel.Size = new System.Drawing.Size(563, 32);
            this.leftTopTitlePanel.TabIndex = 0;
            // 
            // serverSelectCheckBox
            // 
            this.serverSelectCheckBox.AutoSize = true;
            this.serverSelectCheckBox.Checked = true;
            this.serverSelectCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.serverSelectCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serverSelectCheckBox.Location = new System.Drawing.Point(8, 8);
            this.serverSelectCheckBox.Name = "serverSelectCheckBox";
            this.serverSelectCheckBox.Size = new System.Drawing.Size(90, 17);
            this.serverSelectCheckBox.TabIndex = 0;
            this.serverSelectCheckBox.Text = "BOBSERVER";
            this.serverSelectCheckBox.UseVisualStyleBackColor = true;
            this.serverSelectCheckBox.CheckedChanged += new System.EventHandler(this.serverSelectCheckBox_CheckedChanged);
            // 
            // authenticationPictureBox
            // 
            this.authenticationPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.authenticationPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.authenticationPictureBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.authenticationPictureBox.Image = global::WelmeVio.BA.Properties.Resources.key11;
            this.authenticationPictureBox.Location = new System.Drawing.Point(509, 0);
            this.authenticationPictureBox.Name = "authenticationPictureBox";
            this.authenticationPictureBox.Size = new System.Drawing.Size(27, 30);
            this.authenticationPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.authenticationPictureBox.TabIndex = 5;
            this.authenticationPictureBox.TabStop = false;
            this.authenticationPictureBox.Click += new System.EventHandler(this.authenticationPictureBox_Click);
            // 
            // deletePictureBox1
            // 
            this.deletePictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("deletePictureBox1.BackgroundImage")));
            this.deletePictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.deletePictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.deletePictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.deletePictureBox1.Location = new System.Drawing.Point(536, 0);
            this.deletePictureBox1.Name = "deletePictureBox1";
            this.deletePictureBox1.Size = new System.Drawing.Size(27, 30);
            this.deletePictureBox1.TabIndex = 0;
            this.deletePictureBox1.TabStop = false;
            this.deletePictureBox1.Click += new System.EventHandler(this.deletePictureBox_Click);
            // 
            // rightDeletePanel
            // 
            this.rightDeletePanel.BackColor = System.Drawing.Color.White;
            this.rightDeletePanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightDeletePanel.Location = new System.Drawing.Point(536, 32);
            this.rightDeletePanel.Name = "rightDeletePanel";
            this.rightDeletePanel.Size = new System.Drawing.Size(27, 36);
            this.rightDeletePanel.TabIndex = 4;
            // 
            // SQLSingleServerControl
            // 
            this.AllowAutoResize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.databasePanel);
            this.Controls.Add(this.selectAllPanel);
            this.Controls.Add(this.databaseLeftSpacerPanel);
            this.Controls.Add(this.rightDeletePanel);
            this.Controls.Add(this.leftTopTitlePanel);
            this.Name = "SQLSingleServerControl";
            this.ResizeMargin = 10;
            this.Size = new System.Drawing.Size(563, 68);
            this.selectAllPanel.ResumeLayout(false);
            this.selectAllPanel.PerformLayout();
            this.leftTopTitlePanel.ResumeLayout(false);
            this.leftTopTitlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.authenticationPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deletePictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        public SQLServerSelection ServerSelection
        {
            get { return serverSelection; }
            set { serverSelection = value; }
        }

        /// <summary>
        /// The server checkbox text is rebuilt at runtime by UpdateDescription, so this designer
        /// placeholder uses the Ignore attribute instead of the targeted one on the two select-all
        /// texts.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("serverSelectCheckBox", "Text")]
        private static string lsServerSelectCheckBoxText = "BOBSERVER";

        [TargetedLocalizedSetting("selectAllCheckBox", "Text")]
        private static string lsSelectAllCheckBoxText = "Select all databases";

        [TargetedLocalizedSetting("selectAllLabel", "Text")]
        private static string lsSelectAllLabelText = " (new databases will also be included)";


        [LocalizedSetting]
        private static string
            lsConnectionDetailsUpdated = "Connection details updated",
            lsErrorConnectingToServer = "Error connecting to server",
            lsConnecting = "Connecting...";

        private static string lsFetchingDatabaseList = "Fetching database list...";

        [LocalizedSetting]
        private static string
            lsWarningDatabaseListHasChanged = "Warning: databases have been added or removed on server",
            lsWarningSelectedDatabasesHaveBeenRemoved = "Warning: selected database(s) have been removed";

        #region ***** Synchronization Methods *****

        public override void LoadMe()
        {
            UpdateDescription();

            // Setting these raises their CheckedChanged handlers if the value differs, which shows
            // or hides the database area and enables or disables the panel.
            serverSelectCheckBox.Checked = serverSelection.IsActive;
            selectAllCheckBox.Checked = serverSelection.IsAllDatabases;

            // Must follow the select-all assignment, because AddDatabases reads
            // selectAllCheckBox.Checked to pre-check each new box.
            RefreshDatabases();

            base.LoadMe();
        }


        public override void SaveMe()
        {
            UpdateDescription();

            ArrayList allDatabases = new ArrayList();
            ArrayList selectedDatabases = new ArrayList();

            // Every child of databasePanel is cast to CheckBox, so the panel must hold only the
            // checkboxes AddDatabases creates. For example, master checked and sales unchecked
            // give selected ["master"] and all ["master","sales"].
            foreach (CheckBox checkBox in databasePanel.Controls)
            {
                if (checkBox.Checked)
                {
                    selectedDatabases.Add(checkBox.Text);
                }

                allDatabases.Add(checkBox.Text);
            }

            // Passes the select-all flag, the checked names, every displayed name and the server's
            // active state, so the displayed list (possibly refreshed from the server) becomes the
            // remembered list.
            serverSelection.DesignTimeUpdateSelections(
                selectAllCheckBox.Checked,
                (string[])
                selectedDatabases.ToArray(typeof(string)),
                (string[])
                allDatabases.ToArray(typeof(string)),
                serverSelectCheckBox.Checked);

            base.SaveMe();
        }

        private delegate void StatusMessageHandler(string statusMessage);

        /// <summary>
        /// Updates the description.
        /// </summary>
        private void UpdateDescription()
        {
            // A null status shows only the instance name and the authentication description.
            UpdateDescription(null);
        }        
        /// <summary>
        /// Updates the description.
        /// </summary>
        /// <param name="statusMessage">The status message.</param>
        private void UpdateDescription(string statusMessage)
        {
            if (InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the update, so the background check's
                // messages appear in order.
                Invoke(new StatusMessageHandler(UpdateDescription), new object[] { statusMessage });
            }
            else
            {
                // Example: instance SQL01 with AuthDescription Windows gives "SQL01 (Windows)",
                // and with lsConnecting it becomes "SQL01 (Windows)- Connecting...".
                serverSelectCheckBox.Text = string.Format("{0} ({1})", serverSelection.InstanceName, serverSelection.AuthDescription);

                if (!string.IsNullOrEmpty(statusMessage))
                {
                    serverSelectCheckBox.Text += "- " + statusMessage;
                }
            }
        }

        #endregion

        #region ***** Databases Members *****

        /// <summary>
        /// Builds one checkbox per name, checked up front when select-all is on, then checks each
        /// name found in inclusions. Names in inclusions that are absent from databases are
        /// ignored, and matching uses exact string equality.
        /// </summary>
        private void AddDatabases(string[] databases, string[] inclusions)
        {            
            ArrayList checkBoxes = new ArrayList();

            foreach (string database in databases)
			{
                CheckBox checkBox = new CheckBox();
                checkBox.Text = database;

                if (selectAllCheckBox.Checked)
                {
                    checkBox.Checked = true;
                }

                checkBox.CheckedChanged += database_CheckedChanged;

                checkBoxes.Add(checkBox);
            }

            // Runs after the handler is attached, so each box it checks raises
            // database_CheckedChanged. This is why the background rebuild sets noChange around
            // this call.
            foreach (string inclusion in inclusions)
            {
                foreach (CheckBox checkBox in checkBoxes)
                {
                    if (inclusion == checkBox.Text)
                    {
                        checkBox.Checked = true;
                    }
                }
            }

            // All boxes are added in one batch after their states are set.
            databasePanel.Add((Control[])checkBoxes.ToArray(typeof(Control)));
        }


        private delegate void StringArrayHandler(string[] strings, bool dummy);

        private void ResetDatabasesDisplay(string[] allDatabases, bool dummy)
        {
            if (InvokeRequired)
            {
                Invoke(new StringArrayHandler(ResetDatabasesDisplay), new object[] { allDatabases, dummy });                
            }
            else
            {                
                // Inclusions always come from serverSelection.IncludeDatabases, so the saved
                // selection is reapplied to whatever list is passed in.
                databasePanel.Controls.Clear();
                AddDatabases(allDatabases, serverSelection.IncludeDatabases);
            }
        }

        #endregion

        #region ***** Refresh Members *****

        public void RefreshDatabases()
        {
            // Shows the remembered list at once, then disables the panel until the server check
            // finishes.
            ResetDatabasesDisplay(serverSelection.AllRememberedDatabases, false);

            PreventDatabaseChanges();
            if (BasicPreferences.SupportMode)
            {
                // In support mode the server is never contacted and the panel stays disabled.
                return;
            }
            // Runs CheckDatabasesWithServer asynchronously so connection timeouts do not block the
            // UI. Only its success paths re-enable the panel.
            new NoArgsHandler(CheckDatabasesWithServer).BeginInvoke(null, null);
        }


        private delegate void NoArgsHandler();

        /// <summary>
        /// Runs off the UI thread. Status text and panel state reach the controls through the
        /// marshalling helpers.
        /// </summary>
        private void CheckDatabasesWithServer()
        {
            UpdateDescription(lsConnecting);
            var server = serverSelection.GetServer();
            Exception connectException;
            // Support mode is checked again here, and the short-circuit skips TestConnection. On
            // failure the method returns with the error text and the panel left disabled.
            var connected = !BasicPreferences.SupportMode && server.TestConnection(MSSqlServer.SQLTimeoutInSeconds, out connectException);
            if (!connected)
            {
                UpdateDescription(lsErrorConnectingToServer);
                return;
            }
            UpdateDescription(lsFetchingDatabaseList);

            List<string> databases;
            try
            {
                // Any exception from fetching the list is reported as a connection error.
                databases = new List<string>(server.GetDatabases(MSSqlServer.SQLTimeoutInSeconds));
            }
            catch (Exception)
            {
                UpdateDescription(lsErrorConnectingToServer);
                return;
            }

            List<string> add = new List<string>();
            List<string> remove = new List<string>();

            // Diff against the remembered list. Example: remembered {A,B} and server {B,C} give
            // add [C] and remove [A]. If A is in IncludeDatabases, anySelectedRemoved becomes
            // true.
            List<string> all = new List<string>(serverSelection.AllRememberedDatabases);

            foreach (string database in databases)
            {
                if (!all.Contains(database))
                {
                    add.Add(database);
                }
            }

            bool anySelectedRemoved = false;
            remove = new List<string>();
            List<string> includes = new List<string>(serverSelection.IncludeDatabases);
            foreach (string database in all)
            {
                if (!databases.Contains(database))
                {
                    remove.Add(database);

                    if (includes.Contains(database))
                    {
                        anySelectedRemoved = true;
                    }
                }
            }


            bool changed = (add.Count > 0) || (remove.Count > 0);

            if (changed)
            {
                // if the user made explicit changes, let's not do anything here...
                if (HasChanged)
                {
                    // Unsaved user edits win: the live list is not shown, only the warning, and
                    // the panel remains disabled.
                    UpdateDescription(lsWarningDatabaseListHasChanged);
                    return;
                }
                else
                {
                    lock (lockMe)
                    {
                        noChange = true;
                        // Displays the live server list. The remembered list in serverSelection
                        // changes only when SaveMe later passes all displayed names.
                        ResetDatabasesDisplay(databases.ToArray(), false);
                    }
                    noChange = false;

                    if (anySelectedRemoved)
                    {
                        // Marks the control dirty so saving records the reduced selection. It also
                        // enables the panel so the user can adjust it, and keeps the warning
                        // visible.
                        HasChanged = true;
                        UpdateDescription(lsWarningSelectedDatabasesHaveBeenRemoved);
                        AllowDatabaseChanges();
                        return; // don't allow select all auto check
                    }
                }
            }
                
            // Clears the status text. The final enabled state matches what the select-all handler
            // would set.
            UpdateDescription(null);
            if (selectAllCheckBox.Checked)
            {
                 PreventDatabaseChanges();
            }
            else
            {
                AllowDatabaseChanges();
            }
        }

        private void PreventDatabaseChanges()
        {
            if (InvokeRequired)
            {
                Invoke(new NoArgsHandler(PreventDatabaseChanges));
            }
            else
            {
                // While disabled, the user cannot toggle individual databases. Select-all and the
                // background check both use this state.
                databasePanel.Enabled = false;
            }
        }
        private void AllowDatabaseChanges()
        {
            if (InvokeRequired)
            {
                Invoke(new NoArgsHandler(AllowDatabaseChanges));
            }
            else
            {
                databasePanel.Enabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer container before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void database_CheckedChanged(object sender, EventArgs e)
        {
            // when clearing the database list (update polling), this is fired, disabling the use
            // of checkboxes, that's why we need a flag to avoid this.
            if (noChange)
            {
                return;
            }

            // Any real toggle marks the page dirty so SaveMe will run.
            HasChanged = true;
        }

        /// <summary>
        /// Occurs when [remove me].
        /// </summary>
        public event RemoveMeEventHandler RemoveMe;

        /// <summary>
        /// Delegate handler for the RemoveMe event.
        /// </summary>
        public delegate void RemoveMeEventHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Handles the Click event of the deletePictureBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void deletePictureBox_Click(object sender, System.EventArgs e)
        {
            // Passes this control as sender so the subscriber knows which server entry's delete
            // icon was clicked.
            RemoveMe.Invoke(this, new System.EventArgs());
        }
       
        /// <summary>
        /// Handles the CheckedChanged event of the selectAllCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void selectAllCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking select-all clears every box rather than restoring earlier picks. Each
            // change raises database_CheckedChanged and marks the control dirty.
            SetDatabaseCheckedStatus(selectAllCheckBox.Checked);

            if (selectAllCheckBox.Checked)
            {
                PreventDatabaseChanges();
            }
            else
            {
                AllowDatabaseChanges();
            }
        }

        private void SetDatabaseCheckedStatus(bool value)
        {
            // Relies on the same rule as SaveMe: the panel holds only CheckBoxes.
            foreach (CheckBox checkBox in databasePanel.Controls)
            {
                checkBox.Checked = value;
            }
        }

        private void serverSelectCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // An excluded server hides its database list and select-all row. DoAutoResize is
            // called after the visibility changes so the resize sees the new layout.
            databasePanel.Visible = serverSelectCheckBox.Checked;
            selectAllPanel.Visible = serverSelectCheckBox.Checked;
            selectAllCheckBox.Enabled = serverSelectCheckBox.Checked;
            HasChanged = true;

            DoAutoResize();
        }

        private void authenticationPictureBox_Click(object sender, EventArgs e)
        {
            MSSQLAuthentication msAuth = new MSSQLAuthentication();
            // The dialog starts from the current SqlServer. Cancel leaves authentication, dirty
            // state and description unchanged.
            if (msAuth.ShowDialog(ServerSelection.SqlServer, this) == DialogResult.OK)
            {
                ServerSelection.ChangeAuth(msAuth.Auth);
                HasChanged = true;
                // Rebuilds the title with the new AuthDescription and appends the confirmation
                // message.
                UpdateDescription(lsConnectionDetailsUpdated);
            }
        }

    }
}
