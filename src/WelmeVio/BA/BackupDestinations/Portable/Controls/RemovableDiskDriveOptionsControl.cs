/*
 * Edits a RemovableDiskDrive setting, choosing either a local drive letter with a path on it or a
 * network share with a logon. The constructor fills the drive list from setting.DetectDrives and
 * seeds a default path, and LoadMe copies the setting into the controls. ValidateMe checks the
 * local path or confirms network access, and SaveMe writes the choices back to the setting. The
 * logon field carries state between calls: LoadMe sets it, a successful remote ValidateMe replaces
 * it, and SaveMe stores it. Every change handler only raises HasChanged, and
 * SetDestinationUIContextKind hides the backup-only rows when the control is used in restore or
 * recovery contexts.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

using WelmeVio.Windows.Forms.Validation;
using WelmeVio.Windows.Forms.Validation.Converters;
using WelmeVio.Windows.Forms.Validation.Validators;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.IO;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Windows.Forms.Helpers;
using System.Drawing;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    /// <summary>
    /// Removable hard drive options, used in the wizard and when 
    /// editing REV and Quikstor destinations
    /// </summary>
    public sealed partial class RemovableDiskDriveOptionsControl : AutosizingSettingContainer, ISaveLoadableEndPoint, IRunInDestinationUIContext
    {
        public RemovableDiskDriveOptionsControl(RemovableDiskDrive setting)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Runs after InitializeComponent so that the controls it localizes already exist.
            LocalizedSettings.LocalizeControl(this, typeof(RemovableDiskDriveOptionsControl));

            SuspendLayout();
            tableLayoutPanel1.SuspendLayout();

            // The setting must be assigned before PopulateCombobox, because that method calls
            // setting.DetectDrives.
            this.setting = setting;

            PopulateCombobox();

            //automatically choose a drive
            if (setting.DriveLetter == '\0' && cboDriveLetter.Items.Count > 0) cboDriveLetter.SelectedIndex = 0;

            // The path row appears only for settings that allow a subdirectory; LoadMe later
            // overwrites the seeded default when a stored path exists.
            lblPath.Visible = txtLocalPath.Visible = btnBrowseLocal.Visible = btnInsertVariable.Visible = setting.AllowsSubdirectory;

            if (txtLocalPath.Visible)
                txtLocalPath.Text = @"\PrineRex\%JOB_NAME%\";

            tableLayoutPanel1.ResumeLayout(false);

            ResumeLayout();
        }

        //-------------------------------------------------------------------------

        #region fields and properties

        private RemovableDiskDrive setting;

        #endregion

        //-------------------------------------------------------------------------

        #region private functions

        private void EnableLocalControls(bool value)
        {
            // Changes only Enabled, so controls that LoadMe or the context hid stay hidden.
            lblDrive.Enabled = value;
            lblPath.Enabled = value;
            btnBrowseLocal.Enabled = value;
            btnInsertVariable.Enabled = value;
            refreshButton.Enabled = value;
            cboDriveLetter.Enabled = value;
            chkEject.Enabled = value;
            chkNTFSCompression.Enabled = value;
            txtLocalPath.Enabled = value;
        }

        private void EnableRemoteControls(bool value)
        {
            browseUNCButton.Enabled = value;
            lblUNC.Enabled = value;
            txtUNCPath.Enabled = value;
        }

        /// <summary>
        /// Picks the first item whose text starts with the stored letter, ignoring case; for
        /// example, items "D:", "E:" with stored 'e' select index 1.
        /// </summary>
        private void SearchForDriveLetter()
        {
            for (int i = 0; i < cboDriveLetter.Items.Count; i++)
            {
                if (cboDriveLetter.Items[i].ToString().ToUpper().StartsWith(setting.DriveLetter.ToString().ToUpper()))
                {
                    cboDriveLetter.SelectedIndex = i;
                    break;
                }
            }

            // With no match, a stored letter is written into the text, e.g. "F:", so a drive that
            // is not connected still shows its saved letter; only an unset letter falls back to
            // the first detected drive.
            if (cboDriveLetter.SelectedIndex == -1)
            {
                if (setting.DriveLetter == '\0')
                {
                    if (cboDriveLetter.Items.Count > 0) cboDriveLetter.SelectedIndex = 0;
                }
                else
                {
                    //show the problem visibly as not connected*
                    cboDriveLetter.Text = setting.DriveLetter + ":";
                }
            }
        }

        /// <summary>
        /// Clearing the items drops the selection, which is why SearchForDriveLetter runs again
        /// afterwards; the constructor, LoadMe and the Detect button all rebuild the list this way.
        /// </summary>
        private void PopulateCombobox()
        {
            char[] drives = setting.DetectDrives();

            cboDriveLetter.Items.Clear();
            foreach (char d in drives)
                cboDriveLetter.Items.Add(d + ":");

            SearchForDriveLetter();
        }

        #endregion

        //------------------------------------------------------------------------------

        #region ISaveLoadableEndPoint Members

        public override void LoadMe()
        {
            // The designer creates the control disabled, so it stays inert until a load has
            // happened.
            Enabled = true;

            base.LoadMe();

            if (setting.IsLocal())
            {
                radLocal.Checked = true;

                // DestinationPath holds the drive and colon followed by the path, e.g.
                // "E:\Backups\", which leaves "\Backups\" for the text box; the length check keeps
                // Substring from throwing on shorter values.
                if (setting.DestinationPath.Length >= 2)
                {
                    txtLocalPath.Text = setting.DestinationPath.Substring(2);
                    PopulateCombobox();
                }
            }
            else
            {
                radRemote.Checked = true;
            }

            // Share and logon load in both modes, so switching to remote later starts from the
            // stored values.
            logon = setting.Logon;
            this.txtUNCPath.Text = setting.NetworkShare;

            chkEject.Checked = setting.EjectAfterBackup;

            chkNTFSCompression.Visible = setting.AllowsNTFSCompression;
            chkNTFSCompression.Checked = setting.NTFSCompression;

            // When the setting allows no network connection, the mode choice and UNC controls are
            // hidden and local mode is forced.
            if (!setting.AllowsNetworkConnection)
            {
                Control[] torem = new Control[] { 
                    this.radLocal, this.radRemote, 
                    this.lblUNC, this.txtUNCPath, this.browseUNCButton 
                };
                foreach (Control c in torem) c.Visible = false;

                // now don't give them a choice.
                this.radLocal.Checked = true;
            }

            SearchForDriveLetter();
        }

        public override void SaveMe()
        {
            // In local mode the combo text and path are joined, e.g. "E:" +
            // "\PrineRex\%JOB_NAME%\"; an empty combo leaves the previous DestinationPath
            // untouched, and NetworkShare is never changed here.
            if (radLocal.Checked)
            {
                if (cboDriveLetter.Text != String.Empty)
                {
                    setting.DestinationPath = cboDriveLetter.Text + txtLocalPath.Text;
                }

                setting.EjectAfterBackup = chkEject.Checked;
                if (setting.AllowsNTFSCompression)
                    setting.NTFSCompression = chkNTFSCompression.Checked;
            }
            else
            {
                // Remote mode always clears eject and stores whatever logon the last load or
                // successful validation left in the field.
                setting.NetworkShare = txtUNCPath.Text;
                setting.EjectAfterBackup = false;
                setting.Logon = logon;
            }

            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // The base checks run first, and later steps are skipped or combined so that a base
            // failure is never overturned.
            bool status = base.ValidateMe(errorStringList, ref abortValidation,
                ref disableBypass);

            if (radLocal.Checked)
            {
                // The combined drive and path string is checked, with the path label text used as
                // the field name in errors.
                LocalPathValidator lpv = new LocalPathValidator();
                status = status && lpv.Validate(cboDriveLetter.Text + txtLocalPath.Text, lblPath.Text, errorStringList);
            }
            else
            {
                if (status)
                {
                    // Network access is confirmed only once the base checks pass; the confirmed
                    // logon is kept for SaveMe, and a refusal fails validation immediately.
                    NetworkPath np = new NetworkPath(txtUNCPath.Text, new WelmeVio.UserId.LogonUPD(true));
                    if (np.ConfirmAuth(this))
                    {
                        this.logon = np.Logon;
                    }
                    else return false;
                }
            }

            return status;
        }

        #endregion

        //------------------------------------------------------------------------------
        #region auto-generated code

        #region private controls

        private Label label1;
        private RadioButton radLocal;
        private RadioButton radRemote;
        private Label lblDrive;
        private Label lblUNC;
        private TextBoxWithValidator txtUNCPath;
        private ComboBoxWithValidator cboDriveLetter;
        private CheckBox chkEject;
        private Label lblWhere;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// Shared between ValidateMe and SaveMe; it is not a designer control despite sitting among
        /// them.
        /// </summary>
        private WelmeVio.UserId.LogonUPD logon;
        private FlowLayoutPanel flowLayoutPanel2;
        private CortexButton refreshButton;
        private CortexButton browseUNCButton;
        private CheckBox chkNTFSCompression;
        private Label lblPath;
        private CortexButton btnBrowseLocal;
        private TextBoxWithInsert txtLocalPath;
        private CortexButton btnInsertVariable;
        private FlowLayoutPanel flowLayoutPanel3;
        private System.ComponentModel.IContainer components = null;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.radLocal = new System.Windows.Forms.RadioButton();
            this.radRemote = new System.Windows.Forms.RadioButton();
            this.lblDrive = new System.Windows.Forms.Label();
            this.lblUNC = new System.Windows.Forms.Label();
            this.chkEject = new System.Windows.Forms.CheckBox();
            this.lblWhere = new System.Windows.Forms.Label();
            this.refreshButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.browseUNCButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.chkNTFSCompression = new System.Windows.Forms.CheckBox();
            this.lblPath = new System.Windows.Forms.Label();
            this.btnBrowseLocal = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.txtLocalPath = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.btnInsertVariable = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.cboDriveLetter = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.txtUNCPath = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 2;
            // 
            // radLocal
            // 
            this.radLocal.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radLocal, 2);
            this.radLocal.Location = new System.Drawing.Point(3, 16);
            this.radLocal.Name = "radLocal";
            this.radLocal.Size = new System.Drawing.Size(183, 17);
            this.radLocal.TabIndex = 0;
            this.radLocal.TabStop = true;
            this.radLocal.Text = "Locally - directly to this computer";
            this.radLocal.UseVisualStyleBackColor = true;
            this.radLocal.CheckedChanged += new System.EventHandler(this.radLocal_CheckedChanged);
            // 
            // radRemote
            // 
            this.radRemote.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radRemote, 2);
            this.radRemote.Location = new System.Drawing.Point(3, 150);
            this.radRemote.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.radRemote.Name = "radRemote";
            this.radRemote.Size = new System.Drawing.Size(326, 17);
            this.radRemote.TabIndex = 8;
            this.radRemote.TabStop = true;
            this.radRemote.Text = "Remotely - to another computer, and shared over the network";
            this.radRemote.UseVisualStyleBackColor = true;
            this.radRemote.CheckedChanged += new System.EventHandler(this.radRemote_CheckedChanged);
            // 
            // lblDrive
            // 
            this.lblDrive.AutoSize = true;
            this.lblDrive.Location = new System.Drawing.Point(15, 42);
            this.lblDrive.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblDrive.Name = "lblDrive";
            this.lblDrive.Size = new System.Drawing.Size(65, 13);
            this.lblDrive.TabIndex = 3;
            this.lblDrive.Text = "Drive letter:";
            // 
            // lblUNC
            // 
            this.lblUNC.AutoSize = true;
            this.lblUNC.Enabled = false;
            this.lblUNC.Location = new System.Drawing.Point(15, 6);
            this.lblUNC.Margin = new System.Windows.Forms.Padding(15, 6, 3, 0);
            this.lblUNC.Name = "lblUNC";
            this.lblUNC.Size = new System.Drawing.Size(97, 13);
            this.lblUNC.TabIndex = 8;
            this.lblUNC.Text = "UNC path to drive:";
            // 
            // chkEject
            // 
            this.chkEject.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkEject, 2);
            this.chkEject.Location = new System.Drawing.Point(15, 95);
            this.chkEject.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.chkEject.Name = "chkEject";
            this.chkEject.Size = new System.Drawing.Size(180, 17);
            this.chkEject.TabIndex = 6;
            this.chkEject.Text = "Eject the disk after each backup";
            this.chkEject.UseVisualStyleBackColor = true;
            this.chkEject.CheckedChanged += new System.EventHandler(this.checkbox_CheckChanged);
            // 
            // lblWhere
            // 
            this.lblWhere.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblWhere, 2);
            this.lblWhere.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblWhere.Location = new System.Drawing.Point(3, 0);
            this.lblWhere.Name = "lblWhere";
            this.lblWhere.Size = new System.Drawing.Size(148, 13);
            this.lblWhere.TabIndex = 0;
            this.lblWhere.Text = "How is your drive connected?";
            // 
            // refreshButton
            // 
            this.refreshButton.AutoSize = true;
            this.refreshButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.refreshButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.refreshButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.refreshButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.refreshButton.Location = new System.Drawing.Point(74, 2);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.refreshButton.MinimumSize = new System.Drawing.Size(75, 0);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(75, 23);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "&Detect";
            this.refreshButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.refreshButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // browseUNCButton
            // 
            this.browseUNCButton.AutoSize = true;
            this.browseUNCButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.browseUNCButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.browseUNCButton.Enabled = false;
            this.browseUNCButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.browseUNCButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseUNCButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseUNCButton.Location = new System.Drawing.Point(374, 2);
            this.browseUNCButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.browseUNCButton.MinimumSize = new System.Drawing.Size(90, 0);
            this.browseUNCButton.Name = "browseUNCButton";
            this.browseUNCButton.Size = new System.Drawing.Size(90, 23);
            this.browseUNCButton.TabIndex = 10;
            this.browseUNCButton.Text = "Browse...";
            this.browseUNCButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.browseUNCButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.browseUNCButton.UseVisualStyleBackColor = true;
            this.browseUNCButton.Click += new System.EventHandler(this.browseUNCButton_Click);
            // 
            // chkNTFSCompression
            // 
            this.chkNTFSCompression.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkNTFSCompression, 2);
            this.chkNTFSCompression.Location = new System.Drawing.Point(15, 118);
            this.chkNTFSCompression.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.chkNTFSCompression.Name = "chkNTFSCompression";
            this.chkNTFSCompression.Size = new System.Drawing.Size(155, 17);
            this.chkNTFSCompression.TabIndex = 7;
            this.chkNTFSCompression.Text = "Turn on NTFS Compression";
            this.chkNTFSCompression.UseVisualStyleBackColor = true;
            this.chkNTFSCompression.CheckedChanged += new System.EventHandler(this.checkbox_CheckChanged);
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(15, 70);
            this.lblPath.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(75, 13);
            this.lblPath.TabIndex = 12;
            this.lblPath.Text = "Path on drive:";
            // 
            // btnBrowseLocal
            // 
            this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnBrowseLocal.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBrowseLocal.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnBrowseLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseLocal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseLocal.Location = new System.Drawing.Point(259, 2);
            this.btnBrowseLocal.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.btnBrowseLocal.Name = "btnBrowseLocal";
            this.btnBrowseLocal.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseLocal.TabIndex = 4;
            this.btnBrowseLocal.Text = "...";
            this.btnBrowseLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnBrowseLocal.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowseLocal.UseVisualStyleBackColor = true;
            this.btnBrowseLocal.Click += new System.EventHandler(this.btnBrowseLocal_Click);
            // 
            // txtLocalPath
            // 
            this.txtLocalPath.Location = new System.Drawing.Point(3, 3);
            this.txtLocalPath.Name = "txtLocalPath";
            this.txtLocalPath.Size = new System.Drawing.Size(250, 21);
            this.txtLocalPath.TabIndex = 3;
            this.txtLocalPath.Text = "\\";
            this.txtLocalPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtLocalPath.Validator.FieldDescription = "Path on drive";
            this.txtLocalPath.Validator.Validators.RequireContent = true;
            this.txtLocalPath.TextChanged += new System.EventHandler(this.txtLocalPath_TextChanged);
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(290, 2);
            this.btnInsertVariable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(101, 23);
            this.btnInsertVariable.TabIndex = 5;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblWhere, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.radLocal, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblDrive, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblPath, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.radRemote, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.chkNTFSCompression, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.chkEject, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel3, 0, 7);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(510, 198);
            this.tableLayoutPanel1.TabIndex = 18;
            this.tableLayoutPanel1.SizeChanged += new System.EventHandler(this.tableLayoutPanel1_SizeChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.Controls.Add(this.cboDriveLetter);
            this.flowLayoutPanel1.Controls.Add(this.refreshButton);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(90, 36);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(420, 28);
            this.flowLayoutPanel1.TabIndex = 13;
            // 
            // cboDriveLetter
            // 
            this.cboDriveLetter.FormattingEnabled = true;
            this.cboDriveLetter.Location = new System.Drawing.Point(3, 3);
            this.cboDriveLetter.MaxLength = 2;
            this.cboDriveLetter.Name = "cboDriveLetter";
            this.cboDriveLetter.Size = new System.Drawing.Size(65, 21);
            this.cboDriveLetter.TabIndex = 1;
            this.cboDriveLetter.Validator.Converters.ConvertToDriveLetter = true;
            this.cboDriveLetter.Validator.FieldDescription = "Drive letter";
            this.cboDriveLetter.Validator.Validators.RequireContent = true;
            this.cboDriveLetter.Validator.Validators.RequireDriveLetter = true;
            this.cboDriveLetter.SelectedIndexChanged += new System.EventHandler(this.cboDriveLetter_SelectedIndexChanged);
            this.cboDriveLetter.TextChanged += new System.EventHandler(this.cboDriveLetter_SelectedIndexChanged);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.txtLocalPath);
            this.flowLayoutPanel2.Controls.Add(this.btnBrowseLocal);
            this.flowLayoutPanel2.Controls.Add(this.btnInsertVariable);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(90, 64);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(420, 28);
            this.flowLayoutPanel2.TabIndex = 13;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel3, 2);
            this.flowLayoutPanel3.Controls.Add(this.lblUNC);
            this.flowLayoutPanel3.Controls.Add(this.txtUNCPath);
            this.flowLayoutPanel3.Controls.Add(this.browseUNCButton);
            this.flowLayoutPanel3.Location = new System.Drawing.Point(0, 170);
            this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(467, 28);
            this.flowLayoutPanel3.TabIndex = 14;
            // 
            // txtUNCPath
            // 
            this.txtUNCPath.Enabled = false;
            this.txtUNCPath.Location = new System.Drawing.Point(118, 3);
            this.txtUNCPath.Name = "txtUNCPath";
            this.txtUNCPath.Size = new System.Drawing.Size(250, 21);
            this.txtUNCPath.TabIndex = 9;
            this.txtUNCPath.Validator.Converters.ConvertFromMappedToUNC = true;
            this.txtUNCPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtUNCPath.Validator.FieldDescription = "UNC path to drive";
            this.txtUNCPath.Validator.Validators.RequireContent = true;
            this.txtUNCPath.Validator.Validators.RequireNetworkPath = true;
            this.txtUNCPath.Validator.Validators.RequireNonVirtualPath = true;
            this.txtUNCPath.TextChanged += new System.EventHandler(this.txtUNCPath_TextChanged);
            // 
            // RemovableDiskDriveOptionsControl
            // 
            this.AllowAutoResize = true;
            this.AutoScroll = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.label1);
            this.Enabled = false;
            this.Name = "RemovableDiskDriveOptionsControl";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 15);
            this.ResizeMargin = 15;
            this.Size = new System.Drawing.Size(512, 216);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Both radio buttons raise CheckedChanged on a switch, so each group is enabled or
        /// disabled by its own handler.
        /// </summary>
        private void radLocal_CheckedChanged(object sender, EventArgs e)
        {
            EnableLocalControls(radLocal.Checked);
            HasChanged = true;
        }

        private void radRemote_CheckedChanged(object sender, EventArgs e)
        {
            EnableRemoteControls(radRemote.Checked);
            HasChanged = true;
        }

        /// <summary>
        /// The designer wires both SelectedIndexChanged and TextChanged of the drive combo to this
        /// handler, so typed letters also count as changes.
        /// </summary>
        private void cboDriveLetter_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void checkbox_CheckChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void txtUNCPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void txtLocalPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Detects drives again and tries to reselect the stored drive letter.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e)
        {
            PopulateCombobox();
        }

        /// <summary>
        /// Appends a trailing backslash when missing and puts the caret after it; a cancelled
        /// browse returns an empty path and leaves the text unchanged.
        /// </summary>
        private void browseUNCButton_Click(object sender, EventArgs e)
        {
            FolderBrowser browser = new WelmeVio.Windows.Forms.FolderBrowser(SpecialFolderType.NetConnections,
                lsPleaseSelectThePathToYourREVDrive);
            browser.Show(this);
            if (browser.Path != String.Empty)
            {
                txtUNCPath.Text = browser.Path.EndsWith(@"\") ? browser.Path :
                    browser.Path + (@"\");
                txtUNCPath.SelectionStart = browser.Path.Length + 1;
            }
        }

        private void btnBrowseLocal_Click(object sender, EventArgs e)
        {
            // The browser starts at the selected drive, and the first two characters of its
            // result, the drive letter and colon, are removed, so "E:\Data" becomes "\Data\".
            FolderBrowser browser = new FolderBrowser(cboDriveLetter.Text, lsPleaseSelectThePathToYourRemovableHardDrive);
            browser.Show(this);
            if (browser.Path != String.Empty)
            {
                string s = browser.Path.Substring(2);
                txtLocalPath.Text = s.EndsWith(@"\") ? s : s += @"\";
                txtLocalPath.SelectionStart = browser.Path.Length + 1;
            }
        }

        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            using (InsertVariableForm f = new InsertVariableForm(true, true))
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // A caret at the start is treated as no position, so the variable is appended
                    // rather than put in front of the path.
                    if (txtLocalPath.SelectionStart == 0)
                        txtLocalPath.SelectionStart = txtLocalPath.Text.Length;
                    txtLocalPath.InsertText(f.Variable);
                }
        }

        /// <summary>
        /// Keeps the container's size following the table as rows are shown or hidden.
        /// </summary>
        private void tableLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            DoAutoResize();
        }

        /// <summary>
        /// Renders visible or hidden options based on the context the setting controls
        /// will appear (e.g. a restore source, or a backup destination)
        /// </summary>
        public void SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            // Backup contexts show the eject and compression rows and the variable button, while
            // restore and recovery hide them; any other kind leaves the layout unchanged.
            switch (destinationUIContextKind)
            {
                case DestinationUIContextKind.Backup:
                case DestinationUIContextKind.BackupSimplified:
                    tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(this.chkEject), true);
                    tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(this.chkNTFSCompression), true);
                    this.btnInsertVariable.Visible = true;
                    break;
                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                    tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(this.chkNTFSCompression), false);
                    tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(this.chkEject), false);
                    this.btnInsertVariable.Visible = false;
                    break;
            }
        }
    }
}
