/*
 * Lets the user choose between mirror and backup-with-history for a directory-based backup scheme,
 * as a page in the wizard or in the destination editor. LoadMe reads the scheme's IsMirrorMode
 * into the two radio buttons. Both buttons share one handler, which marks the page changed and
 * raises OptionChangedEvent with the mirror flag. SaveMe stores the chosen mode as the scheme's
 * BackupDirectory value, then rebuilds the default schedule before the base save. The scheme must
 * be assigned, through the constructor or Setting, before loading or saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    [SettingContext("Removable hard drive options, used in the wizard and when editing REV and Quikstor destinations", "REV_detect.jpg")]
    public sealed class ReplicationModeControlForWizard : AutosizingSettingContainer, ISaveLoadableEndPoint
    {
        /// <summary>
        /// isMirror carries radMirror.Checked at the moment the event is raised, so false means
        /// backup with history is selected.
        /// </summary>
        public delegate void OptionChanged(Boolean isMirror);
        public event OptionChanged OptionChangedEvent;
        [WelmeVio.Globalization.LocalizedSettingAttribute]    
        private static string lsOptionsTitle = "Replication mode options";    
        /// <summary>
        /// Each targeted string names a control field declared below and the property to fill, such
        /// as lblBackupHistory and Text.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "lblBackupHistory", "Text" })]
        private static string lsLblBackupHistoryText = "Creates a separate replica of your selected files and folders - one for each day - providing for archival backups";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "radBackupHistory", "Text" })]
        private static string lsRadBackupHistoryText = "Backup with history";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "lblMirror", "Text" })]
        private static string lsLblMirrorText = "Creates one exact replica of your selected files and folders to the backup device";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "radMirror", "Text" })]
        private static string lsRadMirrorText = "Mirror";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "lblChoose", "Text" })]
        private static string lsLblChooseText = "Choose how you wish to replicate your data:";

        private System.Windows.Forms.Label lblChoose;
        private System.Windows.Forms.RadioButton radMirror;
        private System.Windows.Forms.Label lblMirror;
        private System.Windows.Forms.RadioButton radBackupHistory;
        private System.Windows.Forms.Label lblBackupHistory;

        /// <summary>
        /// The scheme that LoadMe reads and SaveMe writes. It stays null until a constructor or the
        /// Setting property assigns it.
        /// </summary>
        private IDirectoryBasedScheme setting;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// LoadMe and SaveMe dereference setting, so it must be assigned before they run. The
        /// parameterless constructor leaves it null until Setting is set.
        /// </summary>
        public ReplicationModeControlForWizard(IDirectoryBasedScheme setting)
        {
            InitializeComponent();
            // Localization runs after InitializeComponent, because the controls it names must
            // exist by then.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ReplicationModeControlForWizard));
            
            this.setting = setting;
        }

        public ReplicationModeControlForWizard()
        {
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ReplicationModeControlForWizard));
        }

        /// <summary>
        /// Assigning a new scheme here does not reload the radio buttons, so LoadMe must be called
        /// again to show it.
        /// </summary>
        public IDirectoryBasedScheme Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        /// <summary>
        /// Both radio buttons use this handler, so one switch raises it twice: once for the button
        /// losing its check and once for the one gaining it. Each call passes radMirror.Checked, so
        /// listeners may see the same value twice.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            // Any toggle marks the page changed, whether a user click or LoadMe caused it.
            this.HasChanged = true;
            // With no subscribers the event is null, and invoking it would throw.
            if (OptionChangedEvent != null)
            {
                OptionChangedEvent(radMirror.Checked);
            }
        }

        #region ISaveLoadableEndPoint Members

        /// <summary>
        /// Setting Checked here fires CheckedChanged. Loading therefore marks the page changed and
        /// raises OptionChangedEvent, unless the button was already checked.
        /// </summary>
        public override void LoadMe()
        {
            // Only one button is set, because radio buttons in the same container clear each other
            // when one is checked.
            if (setting.IsMirrorMode)
            {
                radMirror.Checked = true;
            }
            else
            {
                radBackupHistory.Checked = true;
            }
        }

        /// <summary>
        /// For example, with Mirror checked, BackupDirectory becomes empty. With history checked,
        /// it becomes %FILE_DATE%.
        /// </summary>
        public override void SaveMe()
        {
			// The mode is kept only through BackupDirectory. Mirror clears it, and history sets it
			// to the %FILE_DATE% token, which the labels describe as one copy per day.
			if ( radMirror.Checked )
			{
				setting.BackupDirectory = string.Empty;
			}
			else
			{
				setting.BackupDirectory = "%FILE_DATE%";
			}

            ((BackupScheme)setting).CreateDefaultSchedule();
            // The default schedule is recreated from the mode just written, before the base save
            // runs. The setting must be a BackupScheme, or the cast above throws.
            base.SaveMe();
        }

        /// <summary>
        /// No checks are made, because either radio choice is a valid mode.
        /// </summary>
        public override bool ValidateMe( List<string> errorStringList, ref bool abortValidation, ref bool disableBypass )
        {
            return true;
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on an explicit Dispose. A finalizer call
            // passes false and skips them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.lblBackupHistory = new System.Windows.Forms.Label();
            this.radBackupHistory = new System.Windows.Forms.RadioButton();
            this.lblMirror = new System.Windows.Forms.Label();
            this.radMirror = new System.Windows.Forms.RadioButton();
            this.lblChoose = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblBackupHistory
            // 
            this.lblBackupHistory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBackupHistory.ForeColor = System.Drawing.Color.DimGray;
            this.lblBackupHistory.Location = new System.Drawing.Point(15, 74);
            this.lblBackupHistory.Margin = new System.Windows.Forms.Padding(15, 0, 3, 3);
            this.lblBackupHistory.Name = "lblBackupHistory";
            this.lblBackupHistory.Size = new System.Drawing.Size(470, 31);
            this.lblBackupHistory.TabIndex = 4;
            this.lblBackupHistory.Text = "Creates a separate replica of your selected files and folders - one for each day -" +
    " providing for archival backups";
            // 
            // radBackupHistory
            // 
            this.radBackupHistory.AutoSize = true;
            this.radBackupHistory.Location = new System.Drawing.Point(15, 57);
            this.radBackupHistory.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.radBackupHistory.Name = "radBackupHistory";
            this.radBackupHistory.Size = new System.Drawing.Size(118, 17);
            this.radBackupHistory.TabIndex = 3;
            this.radBackupHistory.TabStop = true;
            this.radBackupHistory.Text = "Backup with history";
            this.radBackupHistory.UseVisualStyleBackColor = true;
            this.radBackupHistory.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // lblMirror
            // 
            this.lblMirror.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMirror.AutoSize = true;
            this.lblMirror.ForeColor = System.Drawing.Color.DimGray;
            this.lblMirror.Location = new System.Drawing.Point(15, 38);
            this.lblMirror.Margin = new System.Windows.Forms.Padding(15, 0, 3, 3);
            this.lblMirror.Name = "lblMirror";
            this.lblMirror.Size = new System.Drawing.Size(393, 13);
            this.lblMirror.TabIndex = 2;
            this.lblMirror.Text = "Creates one exact replica of your selected files and folders to the backup device";
            // 
            // radMirror
            // 
            this.radMirror.AutoSize = true;
            this.radMirror.Location = new System.Drawing.Point(15, 20);
            this.radMirror.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.radMirror.Name = "radMirror";
            this.radMirror.Size = new System.Drawing.Size(53, 17);
            this.radMirror.TabIndex = 1;
            this.radMirror.TabStop = true;
            this.radMirror.Text = "Mirror";
            this.radMirror.UseVisualStyleBackColor = true;
            this.radMirror.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // lblChoose
            // 
            this.lblChoose.AutoSize = true;
            this.lblChoose.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblChoose.Location = new System.Drawing.Point(0, 0);
            this.lblChoose.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lblChoose.Name = "lblChoose";
            this.lblChoose.Size = new System.Drawing.Size(222, 13);
            this.lblChoose.TabIndex = 0;
            this.lblChoose.Text = "Choose how you wish to replicate your data:";
            // 
            // ReplicationModeControlForWizard
            // 
            this.AllowAutoResize = true;
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.radMirror);
            this.Controls.Add(this.lblMirror);
            this.Controls.Add(this.lblChoose);
            this.Controls.Add(this.radBackupHistory);
            this.Controls.Add(this.lblBackupHistory);
            this.Name = "ReplicationModeControlForWizard";
            this.ResizeMargin = 15;
            this.Size = new System.Drawing.Size(495, 120);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
