/*
 * Provides a job-editing settings page that lists the SQL Server instances chosen for backup and
 * lets the user add or remove them. The page holds one SQLServerSelections collection. RefreshList
 * clears the container and builds one SQLSingleServerControl per selection, wiring each row's
 * RemoveMe event back to this page. Adding goes through a modal SQLAddServerForm and removing
 * through a confirmation popup. Both paths update the collection and the rows, log an info event
 * and set HasChanged. LoadMe refreshes the rows before the base load runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Help;
using WelmeVio.BA.Help;
using WelmeVio.BA.BackupSelections;
using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms.Components;
using System.Runtime;

namespace WelmeVio.BA.IO.SQLPicker
{
    /// <summary>
    /// The SQL Servers selection page when editing a job
    /// </summary>
    [SettingContext("The SQL Servers selection page when editing a job", "JS_sql.jpg")]
    public class SQLServerSelectionControl : ExpandableSettingControl, ILoggable
    {
        #region Overridden localized settings
		[TargetedLocalizedSetting(new string[] { "TitleText" })]
		static string lsTitleText = "MSSQL Server selection"; //[[REMOVE]]Used to automatically remove lines from the GETTEXT file[[END REMOVE]]
		[TargetedLocalizedSetting(new string[] { "MSSQLServerSelectionLabel", "Text" })]
		protected static string lsMSSQLServerSelectionLabelText = "Select or add MSSQL Servers for backup:";
		[TargetedLocalizedSetting(new string[] { "addMSSQLServerButton", "Text" })]
        protected static string lsAddMSSQLServerButtonText = "Add MSSQL server...";
        #endregion

        #region Overridden localized settings
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string RemoveServerText = "Do you really want to remove {0} from your backup list?"; //[[REMOVE]]Used to automatically remove lines from the GETTEXT file[[END REMOVE]]
        /// <summary>
        /// Each of these three messages has one placeholder; the handlers below fill it with the
        /// affected server's instance name or the added result.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string ServerAddedText = "{0} added to the backup list."; //[[REMOVE]]Used to automatically remove lines from the GETTEXT file[[END REMOVE]]
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string ServerRemovedText = "{0} removed from the backup list."; //[[REMOVE]]Used to automatically remove lines from the GETTEXT file[[END REMOVE]]
        #endregion

        /// <summary>
        /// Runs once for the type, before its first instance or static member is used, so the
        /// localized strings are loaded before any constructor calls LocalizeControl.
        /// </summary>
        static SQLServerSelectionControl()
        {

            LocalizedSettings.Load(typeof(SQLServerSelectionControl));
        }

        /// <summary>
        /// Source of the rows on the page; every refresh rebuilds them from this collection alone.
        /// </summary>
        SQLServerSelections serverSelections;

        /// <summary>
        /// The setter swaps the collection without touching the rows; call RefreshList or LoadMe
        /// afterwards to show the new content.
        /// </summary>
        public SQLServerSelections ServerSelections
        {
            set { serverSelections = value; }
            get { return serverSelections; }
        }

        private Label MSSQLServerSelectionLabel;
        private System.Windows.Forms.Panel addServerPanel;
        private CortexButton addMSSQLServerButton;
        private WelmeVio.Windows.Forms.Components.FlowSettingContainer serversContainer;
        private IContainer components;

        public SQLServerSelectionControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SQLServerSelectionControl));
            serverSelections = new SQLServerSelections();
            // While support mode is on, the add button is disabled; rows can still raise their
            // remove request.
            addMSSQLServerButton.Enabled = !WelmeVio.Preferences.BasicPreferences.SupportMode;
            HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.sqlServers);
        }

        /// <summary>
        /// Chains to the default constructor, which creates an empty collection first, then
        /// replaces it with the one given.
        /// </summary>
        public SQLServerSelectionControl(SQLServerSelections serverSelections)
            : this()
        {
            this.serverSelections = serverSelections;
        }

        /// <summary>
        /// Discards every existing row and builds new ones, so any state held by a row is lost on
        /// each add or remove.
        /// </summary>
        public void RefreshList()
        {
            this.serversContainer.Clear();
            this.AddServers(serverSelections);
        }

        public override void LoadMe()
        {
            this.RefreshList();
            base.LoadMe();
        }
        /// <summary>
        /// The selection is added before the rebuild, so the new row appears at the position the
        /// collection gives it.
        /// </summary>
        private void AddServerSelections(SQLServerSelection ess)
        {
            this.serverSelections.AddSelection(ess);
            this.RefreshList();
        }

        private void AddServers(SQLServerSelections sqlServerSelections)
        {
            // Rows are gathered first and handed to the container in one call, in the collection's
            // order; each row is loaded before it is added.
            ArrayList controls = new ArrayList();
            this.serversContainer.Controls.Clear();
            foreach (SQLServerSelection eds in sqlServerSelections.Selections)
            {
                SQLSingleServerControl ssc = new SQLSingleServerControl(eds);
                ssc.RemoveMe += new SQLSingleServerControl.RemoveMeEventHandler(this.RemoveEventHandler);
                ssc.LoadMe();
                controls.Add(ssc);
            }
            this.serversContainer.Add((Control[])controls.ToArray(typeof(Control)));
        }



        /// <summary>
        /// When the control is a row, its own selection is removed; the control itself is then also
        /// passed as an IBackupSelection, which is null if it doesn't implement that interface.
        /// </summary>
        private void RemoveServer(Control control)
        {
            SQLSingleServerControl sqlSrvCtrl = control as SQLSingleServerControl;
            if (sqlSrvCtrl != null)
            {
                this.serverSelections.RemoveSelection(sqlSrvCtrl.ServerSelection);
            }
            serverSelections.RemoveSelection(control as IBackupSelection);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.MSSQLServerSelectionLabel = new System.Windows.Forms.Label();
            this.addServerPanel = new System.Windows.Forms.Panel();
            this.addMSSQLServerButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.serversContainer = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.titlePanel.SuspendLayout();
            this.addServerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.White;
            this.titlePanel.TabIndex = 2;
            // 
            // MSSQLServerSelectionLabel
            // 
            this.MSSQLServerSelectionLabel.AutoSize = true;
            this.MSSQLServerSelectionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.MSSQLServerSelectionLabel.Location = new System.Drawing.Point(30, 45);
            this.MSSQLServerSelectionLabel.Name = "MSSQLServerSelectionLabel";
            this.MSSQLServerSelectionLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.MSSQLServerSelectionLabel.Size = new System.Drawing.Size(204, 13);
            this.MSSQLServerSelectionLabel.TabIndex = 2;
            this.MSSQLServerSelectionLabel.Text = "Select or add MSSQL Servers for backup:";
            // 
            // addServerPanel
            // 
            this.addServerPanel.BackColor = System.Drawing.Color.White;
            this.addServerPanel.Controls.Add(this.addMSSQLServerButton);
            this.addServerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.addServerPanel.Location = new System.Drawing.Point(0, 80);
            this.addServerPanel.Name = "addServerPanel";
            this.addServerPanel.Size = new System.Drawing.Size(491, 31);
            this.addServerPanel.TabIndex = 1;
            // 
            // addMSSQLServerButton
            // 
            this.addMSSQLServerButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addMSSQLServerButton.AutoSize = true;
            this.addMSSQLServerButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.addMSSQLServerButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.addMSSQLServerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addMSSQLServerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addMSSQLServerButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addMSSQLServerButton.Location = new System.Drawing.Point(314, 4);
            this.addMSSQLServerButton.Name = "addMSSQLServerButton";
            this.addMSSQLServerButton.Size = new System.Drawing.Size(132, 23);
            this.addMSSQLServerButton.TabIndex = 0;
            this.addMSSQLServerButton.Text = "Add MSSQL server...";
            this.addMSSQLServerButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addMSSQLServerButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.addMSSQLServerButton.UseVisualStyleBackColor = true;
            this.addMSSQLServerButton.Click += new System.EventHandler(this.addSQLServerButton_Click);
            // 
            // serversContainer
            // 
            this.serversContainer.AllowAutoResize = true;
            this.serversContainer.AlternateBackColor = System.Drawing.Color.Lavender;
            this.serversContainer.AlternateBackColorActive = false;
            this.serversContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.serversContainer.BackColor = System.Drawing.Color.White;
            this.serversContainer.Comparer = null;
            this.serversContainer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serversContainer.Location = new System.Drawing.Point(30, 65);
            this.serversContainer.Margin = new System.Windows.Forms.Padding(0);
            this.serversContainer.MinSize = 2;
            this.serversContainer.Name = "serversContainer";
            this.serversContainer.NormalBackColor = System.Drawing.Color.White;
            this.serversContainer.ResizeMargin = 0;
            this.serversContainer.ScrollLocked = false;
            this.serversContainer.Size = new System.Drawing.Size(429, 2);
            this.serversContainer.TabIndex = 0;
            // 
            // SQLServerSelectionControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.serversContainer);
            this.Controls.Add(this.MSSQLServerSelectionLabel);
            this.Controls.Add(this.addServerPanel);
            this.HelpVisible = true;
            this.Name = "SQLServerSelectionControl";
            this.ResizeMargin = 0;
            this.Size = new System.Drawing.Size(491, 111);
            this.TitleText = "MSSQL Server selection";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.addServerPanel, 0);
            this.Controls.SetChildIndex(this.MSSQLServerSelectionLabel, 0);
            this.Controls.SetChildIndex(this.serversContainer, 0);
            this.titlePanel.ResumeLayout(false);
            this.addServerPanel.ResumeLayout(false);
            this.addServerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Explicit interface member, exposing the base class's log category through ILoggable.
        /// </summary>
        WelmeVio.Logging.ILogCategory ILoggable.LogCategory => base.LogCategory;

        /// <summary>
        /// Handles a row's RemoveMe event; senders that aren't rows are ignored. Nothing changes
        /// unless the user confirms with OK.
        /// </summary>
        private void RemoveEventHandler(object sender, EventArgs e)
        {
            SQLSingleServerControl eskc = sender as SQLSingleServerControl;
            if (eskc == null) return;
            using (WarningPopup eqda = new WarningPopup(string.Format(RemoveServerText, eskc.ServerSelection.InstanceName)))
            {
                eqda.ShowDialog();
                if (eqda.DialogResult == DialogResult.OK)
                {
                    RemoveServer(eskc);
                    RefreshList();
                    // The removed row object is still held here, so its instance name is still
                    // available for the log message after the refresh.
                    WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, base.LogCategory.Category, string.Format(ServerRemovedText, eskc.ServerSelection.InstanceName));
                    // Flags the page as edited so the change can be picked up by the base settings
                    // control.
                    base.HasChanged = true;
                }
            }
        }

        private void addSQLServerButton_Click(object sender, EventArgs e)
        {
            using (SQLAddServerForm eskpf = new SQLAddServerForm())
            {
				// Pumps pending messages so the wait cursor is drawn before the modal dialog
				// blocks; it is reset once the dialog closes, whatever the result.
				UseWaitCursor = true;
				System.Windows.Forms.Application.DoEvents();
                eskpf.ShowDialog();
                if (eskpf.DialogResult == DialogResult.OK)
                {
                    // The dialog's Result is both logged through its string form and stored as the
                    // new selection.
                    WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, base.LogCategory.Category, string.Format(ServerAddedText, eskpf.Result));
                    AddServerSelections(eskpf.Result);
                    base.HasChanged = true;
                }
				UseWaitCursor = false;
			}
        }
    }
}
