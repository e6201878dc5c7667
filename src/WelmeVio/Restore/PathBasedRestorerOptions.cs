/*
 * Windows Forms panel where the user chooses how a PathBasedRestorer treats existing files and
 * whether it restores NTFS security attributes, with each choice written straight into the
 * restorer. The constructor stores the restorer before building the controls, because setting the
 * combo box's default index raises SelectedIndexChanged, whose handler writes to the restorer. It
 * then pushes the initial overwrite flags and seeds the check box from the restorer. Later changes
 * reach the restorer only through the two event handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using WelmeVio.Globalization;

namespace WelmeVio.Restore {
    public class PathBasedRestorerOptions: UserControl {
        [TargetedLocalizedSetting("ntfsSecurityCheckBox", "Text")]
		private static string lsNtfsSecurityCheckBoxText = "Restore NTFS security attributes";
		
        [TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "Restore options:";
		
		private Label label1;
		private CheckBox ntfsSecurityCheckBox;
        private ComboBox overwriteComboBox;
        PathBasedRestorer restorer;

        public PathBasedRestorerOptions(PathBasedRestorer restorer) {
            this.restorer = restorer;
            InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(PathBasedRestorerOptions));
            this.restorer.OverwriteExistingFiles = OverWriteExistingFiles;
            this.restorer.RestoreNewerFilesOnly = RestoreNewerFilesOnly;
            // Setting Checked to anything other than the designer default of true raises
            // CheckedChanged, which writes the same value back to the restorer.
            this.ntfsSecurityCheckBox.Enabled = restorer.CanRestoreNtfsStreams;
            this.ntfsSecurityCheckBox.Checked = restorer.RestoreNtfsStreams;

        }
        bool RestoreNtfsStreams {
            get {
                return ntfsSecurityCheckBox.Checked;
            }
        }
        bool OverWriteExistingFiles {
            get {
                // The selected index is cast straight to OverwriteFileType, so the item order in
                // SetOverwriteComboBoxItems must follow the enum's values; at the default index 1
                // this returns true and RestoreNewerFilesOnly returns false.
                OverwriteFileType overwriteType = (OverwriteFileType)overwriteComboBox.SelectedIndex;
                return overwriteType == OverwriteFileType.overwriteExisting;
            }
        }
        
        bool RestoreNewerFilesOnly {
            get {
                OverwriteFileType overwriteType = (OverwriteFileType)overwriteComboBox.SelectedIndex;
                return overwriteType == OverwriteFileType.overwriteNewer;
            }
        }       
        
        private void InitializeComponent() {
			this.label1 = new Label();
			this.ntfsSecurityCheckBox = new CheckBox();
			this.overwriteComboBox = new ComboBox();
			
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.DarkBlue;
			this.label1.Location = new Point(5, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 2017;
			this.label1.Text = "Restore options:";
			// 
			// ntfsSecurityCheckBox
			// 
			this.ntfsSecurityCheckBox.AutoSize = true;
			this.ntfsSecurityCheckBox.Checked = true;
			this.ntfsSecurityCheckBox.CheckState = CheckState.Checked;
			this.ntfsSecurityCheckBox.Location = new Point(7, 50);
			this.ntfsSecurityCheckBox.Margin = new Padding(4, 3, 3, 3);
			this.ntfsSecurityCheckBox.Name = "ntfsSecurityCheckBox";
			this.ntfsSecurityCheckBox.Size = new System.Drawing.Size(183, 17);
			this.ntfsSecurityCheckBox.TabIndex = 2015;
			this.ntfsSecurityCheckBox.Text = "Restore NTFS security attributes";
			this.ntfsSecurityCheckBox.UseVisualStyleBackColor = true;
			this.ntfsSecurityCheckBox.CheckedChanged += new System.EventHandler(this.ntfsSecurityCheckBox_CheckedChanged);
			// 
			// overwriteComboBox
			// 
			this.overwriteComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.overwriteComboBox.FormattingEnabled = true;
			this.overwriteComboBox.Location = new Point(5, 20);
			this.overwriteComboBox.Name = "overwriteComboBox";
			this.overwriteComboBox.Size = new System.Drawing.Size(240, 21);
			this.overwriteComboBox.TabIndex = 2014;
			this.overwriteComboBox.SelectedIndexChanged += new System.EventHandler(this.overwriteComboBox_SelectedIndexChanged);
			SetOverwriteComboBoxItems();
			//
			// PathBasedRestorerOptions
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.overwriteComboBox);
			this.Controls.Add(this.ntfsSecurityCheckBox);
			
			this.Name = "PathBasedRestorerOptions";
			this.Size = new System.Drawing.Size(300, 80);
			
			this.ResumeLayout(false);
		}
		
		protected void ntfsSecurityCheckBox_CheckedChanged(object sender, EventArgs args) {
            this.restorer.RestoreNtfsStreams = this.RestoreNtfsStreams;
		}
		
		protected void overwriteComboBox_SelectedIndexChanged(object sender, EventArgs args) {
            this.restorer.OverwriteExistingFiles = this.OverWriteExistingFiles;
            this.restorer.RestoreNewerFilesOnly = this.RestoreNewerFilesOnly;
		}
        private void SetOverwriteComboBoxItems() {
			string[] items =  {
			  LocalizedEnums.ToString(OverwriteFileType.noOverwrite),
			  LocalizedEnums.ToString(OverwriteFileType.overwriteExisting),
			  LocalizedEnums.ToString(OverwriteFileType.overwriteNewer)
			};
            this.overwriteComboBox.BeginUpdate();
            this.overwriteComboBox.Items.Clear();
			this.overwriteComboBox.Items.AddRange(items);
            this.overwriteComboBox.EndUpdate();
			// Selects the overwriteExisting entry by default; this raises SelectedIndexChanged
			// while InitializeComponent is still running.
			this.overwriteComboBox.SelectedIndex = 1;
        }
	}
}
