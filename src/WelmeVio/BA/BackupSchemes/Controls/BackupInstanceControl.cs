/*
 * Edits one BackupInstance for a manual-scheme run, using a path text box, mode and method enum
 * pickers, and eject and media-change check boxes laid out in a two-column table. Before LoadMe,
 * the caller supplies the scheme (or the capabilities and portable flag separately) and the
 * instance. LoadMe limits the pickers to what the engine supports and shows the check boxes only
 * for portable media. SaveMe writes the editors back into that same instance object. Every
 * editor's change event goes to changedHandler, which sets HasChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Summary description for BackupInstanceControl.
    /// </summary>
    [SettingContext( "Popup text when performing a run now for a job with a manual scheme", "" )]
    public sealed class BackupInstanceControl : AutosizingSettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting(new [] { "lblBackupPath", "Text" })] private static string lsLblBackupPathText = "Backup path";
        [TargetedLocalizedSetting( new[] { "lblBackupMode", "Text" } )] private static string lsLblBackupModeText = "Backup mode";
        [TargetedLocalizedSetting( new[] { "lblBackupMethod", "Text" } )] private static string lsLblBackupMethodText = "Backup method";
        [TargetedLocalizedSetting( new[] { "chkEject", "Text" } )] private static string lsChkEjectText = "Eject after backup (where supported by hardware)";
        [TargetedLocalizedSetting( new[] { "chkMediaChange", "Text" } )] private static string lsChkMediaChangeText = "Media change required for this backup";

        /// <summary>
        /// The enum type names are kept out of localization; the constructor also sets EnumType
        /// from the real types after localizing.
        /// </summary>
        [IgnoreTargetedLocalizedSetting(new[] { "enmBackupMethod", "EnumTypeName" })] private static string lsEnmBackupMethodEnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMethod";
        [IgnoreTargetedLocalizedSetting(new[] { "enmBackupMode", "EnumTypeName" })] private static string lsEnmBackupModeEnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMode";

        [LocalizedSetting] private static string lsBackupPathBlank = "The backup label cannot be blank.";

        private TableLayoutPanel tableLayoutPanel1;

        public BackupInstanceControl()
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(BackupInstanceControl));

            this.enmBackupMethod.EnumType = typeof(BackupMethod);
            this.enmBackupMode.EnumType = typeof(BackupMode);
		}

        private BackupInstance setting;
        private EngineCapabilities engineCapabilities;
        private bool isPortableMedium;

        /// <summary>
        /// Write-only setter that fills the path caption, portable flag and capabilities in one
        /// step. It hides the path label and text box when the scheme does not allow a custom path.
        /// </summary>
        public ManualBackupScheme BackupScheme
        {
            set
            {
                this.lblBackupPath.Text = value.BackupPathDescription;
                this.isPortableMedium = value.IsPortableScheme;
                this.engineCapabilities = value.EngineCapabilities;
                this.txtBackupPath.Visible = this.lblBackupPath.Visible = value.AllowCustomiseBackupPath;
            }
        }

        public EngineCapabilities EngineCapabilities
        {
            set
            {
                this.engineCapabilities = value;
            }
        }

        public bool IsPortableMedium
        {
            set
            {
                this.isPortableMedium = value;
            }
        }

        public BackupInstance BackupInstance
		{
			get
			{
				return setting;
			}
			set
			{
				setting = value;
			}
		}

		/// <summary>
		/// Loads (NO MORE DISPLAYS) the values in the settings object to the form
		/// </summary>
        public override void LoadMe()
		{
            // engineCapabilities is dereferenced without a null check, so BackupScheme or
            // EngineCapabilities must be set before this runs, or a NullReferenceException
            // follows.
            this.enmBackupMode.ValidSelections = this.engineCapabilities.BackupModesAsEnum;

            this.enmBackupMethod.ValidSelections = this.engineCapabilities.BackupMethodsAsEnum;

            this.chkEject.Visible = this.chkMediaChange.Visible = this.isPortableMedium;

            // With no instance assigned, the text box, pickers and check boxes keep whatever they
            // already show.
            if(this.setting != null)
			{
                this.txtBackupPath.Text  = setting.BackupPath;

                this.enmBackupMode.Value = (long)setting.Mode;
                this.enmBackupMethod.Value = (long)setting.Method;

                this.chkEject.Checked = setting.EjectAfterBackup;

                this.chkMediaChange.Checked = setting.IsMediaChange;
            }

            base.LoadMe();
		}
		/// <summary>
		///  Saves the data back INTO THE OBJECT, it makes no attempt to save into the database
		/// </summary>
        public override void SaveMe()
        {
            if ( this.setting != null )
            {
                this.setting.BackupPath = this.txtBackupPath.Text;

                // Mode is cast straight from the long Value, while Method is cast through int
                // first. Both casts assume the picker holds a value of the enum type it was given.
                this.setting.Mode = (BackupMode)this.enmBackupMode.Value;
                this.setting.Method = (BackupMethod)(int)this.enmBackupMethod.Value;

                // Every instance saved from this control is marked Specific, whatever frequency it
                // had before.
                this.setting.FrequencyType        = FrequencyType.Specific;
                // A hidden check box saves false even if it is ticked, so non-portable media never
                // store eject or media-change as set.
                this.setting.EjectAfterBackup     = this.chkEject.Visible && this.chkEject.Checked;
                this.setting.IsMediaChange        = this.chkMediaChange.Visible && this.chkMediaChange.Checked;
            }

            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // The text is checked whether or not the box is visible. The message is only appended;
            // the base implementation still runs and returns the result.
            if ( this.txtBackupPath.Text.Length == 0 )
            {
                errorStringList.Add( lsBackupPathBlank );
            }

            return base.ValidateMe( errorStringList, ref abortValidation, ref disableBypass );
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblBackupPath = new System.Windows.Forms.Label();
            this.lblBackupMode = new System.Windows.Forms.Label();
            this.lblBackupMethod = new System.Windows.Forms.Label();
            this.txtBackupPath = new System.Windows.Forms.TextBox();
            this.chkEject = new System.Windows.Forms.CheckBox();
            this.chkMediaChange = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.enmBackupMethod = new WelmeVio.Windows.Forms.Components.EnumEditor();
            this.enmBackupMode = new WelmeVio.Windows.Forms.Components.EnumEditor();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblBackupPath
            // 
            this.lblBackupPath.AutoSize = true;
            this.lblBackupPath.Location = new System.Drawing.Point(3, 6);
            this.lblBackupPath.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblBackupPath.Name = "lblBackupPath";
            this.lblBackupPath.Size = new System.Drawing.Size(66, 13);
            this.lblBackupPath.TabIndex = 0;
            this.lblBackupPath.Text = "Backup path";
            // 
            // lblBackupMode
            // 
            this.lblBackupMode.AutoSize = true;
            this.lblBackupMode.Location = new System.Drawing.Point(3, 33);
            this.lblBackupMode.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblBackupMode.Name = "lblBackupMode";
            this.lblBackupMode.Size = new System.Drawing.Size(70, 13);
            this.lblBackupMode.TabIndex = 4;
            this.lblBackupMode.Text = "Backup mode";
            // 
            // lblBackupMethod
            // 
            this.lblBackupMethod.AutoSize = true;
            this.lblBackupMethod.Location = new System.Drawing.Point(3, 62);
            this.lblBackupMethod.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblBackupMethod.Name = "lblBackupMethod";
            this.lblBackupMethod.Size = new System.Drawing.Size(80, 13);
            this.lblBackupMethod.TabIndex = 6;
            this.lblBackupMethod.Text = "Backup method";
            // 
            // txtBackupPath
            // 
            this.txtBackupPath.Location = new System.Drawing.Point(89, 3);
            this.txtBackupPath.Name = "txtBackupPath";
            this.txtBackupPath.Size = new System.Drawing.Size(250, 21);
            this.txtBackupPath.TabIndex = 1;
            this.txtBackupPath.TextChanged += new System.EventHandler(this.changedHandler);
            // 
            // chkEject
            // 
            this.chkEject.AutoSize = true;
            this.chkEject.Location = new System.Drawing.Point(89, 88);
            this.chkEject.Name = "chkEject";
            this.chkEject.Size = new System.Drawing.Size(271, 17);
            this.chkEject.TabIndex = 10;
            this.chkEject.Text = "Eject after backup (where supported by hardware)";
            this.chkEject.UseVisualStyleBackColor = true;
            this.chkEject.CheckedChanged += new System.EventHandler(this.changedHandler);
            // 
            // chkMediaChange
            // 
            this.chkMediaChange.AutoSize = true;
            this.chkMediaChange.Location = new System.Drawing.Point(89, 111);
            this.chkMediaChange.Name = "chkMediaChange";
            this.chkMediaChange.Size = new System.Drawing.Size(209, 17);
            this.chkMediaChange.TabIndex = 11;
            this.chkMediaChange.Text = "Media change required for this backup";
            this.chkMediaChange.UseVisualStyleBackColor = true;
            this.chkMediaChange.CheckedChanged += new System.EventHandler(this.changedHandler);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblBackupPath, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkMediaChange, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.enmBackupMethod, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.chkEject, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblBackupMode, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.enmBackupMode, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblBackupMethod, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtBackupPath, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(363, 131);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // enmBackupMethod
            // 
            this.enmBackupMethod.EnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMethod";
            this.enmBackupMethod.Location = new System.Drawing.Point(89, 59);
            this.enmBackupMethod.Name = "enmBackupMethod";
            this.enmBackupMethod.Size = new System.Drawing.Size(250, 23);
            this.enmBackupMethod.TabIndex = 7;
            this.enmBackupMethod.ValidSelections = null;
            this.enmBackupMethod.Value = ((long)(0));
            this.enmBackupMethod.SelectionChanged += new System.EventHandler(this.changedHandler);
            // 
            // enmBackupMode
            // 
            this.enmBackupMode.EnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMode";
            this.enmBackupMode.Location = new System.Drawing.Point(89, 30);
            this.enmBackupMode.Name = "enmBackupMode";
            this.enmBackupMode.Size = new System.Drawing.Size(250, 23);
            this.enmBackupMode.TabIndex = 5;
            this.enmBackupMode.ValidSelections = null;
            this.enmBackupMode.Value = ((long)(0));
            this.enmBackupMode.SelectionChanged += new System.EventHandler(this.changedHandler);
            // 
            // BackupInstanceControl
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "BackupInstanceControl";
            this.Size = new System.Drawing.Size(367, 135);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        private Label lblBackupPath;
        private Label lblBackupMode;
        private Label lblBackupMethod;
        private TextBox txtBackupPath;
        private CheckBox chkEject;
        private CheckBox chkMediaChange;
        private EnumEditor enmBackupMode;
        private EnumEditor enmBackupMethod;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Shared by TextChanged, CheckedChanged and SelectionChanged of all editors. It only flags
        /// the control as changed and writes nothing back to the instance.
        /// </summary>
        private void changedHandler(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }
    }
}
