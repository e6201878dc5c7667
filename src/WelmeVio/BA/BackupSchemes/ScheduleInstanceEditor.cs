/*
 * A one-row control for editing a single ScheduleInstance, with a label, a text box, method and
 * mode selectors, and two check boxes. LoadMe and SaveMe take the same branch. If the linked
 * medium is portable, the text box holds the medium's label and the eject and swap boxes apply.
 * Otherwise the text box holds the backup path, which can be edited and saved only when the scheme
 * allows it. The constructor that takes a scheme sets the instance and limits the selectable
 * methods and modes, so LoadMe and SaveMe need that constructor.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
	/// <summary>Editor for an individual instance entry in a schedule</summary>
	[SettingContext("Dynamic text used on the customize schedule screen", "JS_schd_cust.jpg")]
	public sealed class ScheduleInstanceEditor : SettingContainer, ISaveLoadableEndPoint
	{
		[TargetedLocalizedSetting(new string[] { "lblBackupLabel", "Text" })]
		private static string lsLblBackupLabelText = "Backup label";

		[TargetedLocalizedSetting(new string[] { "chkSwap", "Text" })]
		private static string lsChkSwapText = "Swap before backup";

		[TargetedLocalizedSetting(new string[] { "chkEject", "Text" })]
		private static string lsChkEjectText = "Eject after backup";

		[TargetedLocalizedSetting(new string[] { "eeMode", "EnumTypeName" })]
		private static string lsEeModeEnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMode";

		[TargetedLocalizedSetting(new string[] { "eeMethod", "EnumTypeName" })]
		private static string lsEeMethodEnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMethod";

		[LocalizedSetting]
		private static string vsLabelBlank = "The media label cannot be blank";

		private System.Windows.Forms.Label lblBackupLabel;
		private System.Windows.Forms.CheckBox chkSwap;
		private System.Windows.Forms.TextBox txtLabel;
		private WelmeVio.Windows.Forms.Components.EnumEditor eeMethod;
		private WelmeVio.Windows.Forms.Components.EnumEditor eeMode;
		private System.Windows.Forms.CheckBox chkEject;
		private ScheduleInstance setting;
		/// <summary>
		/// This is taken from the scheme at construction. It controls whether the path box is
		/// read-only and whether SaveMe stores the path.
		/// </summary>
		private bool allowEditBackupPath;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// This constructor leaves setting null, which LoadMe, SaveMe and FrequencyType all
		/// dereference.
		/// </summary>
		public ScheduleInstanceEditor()
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(ScheduleInstanceEditor));
		}

		public ScheduleInstanceEditor(ScheduleInstance setting, BackupScheme scheme)
			: this()
		{
			this.setting = setting;
			allowEditBackupPath = scheme.AllowCustomiseBackupPath;

			// The selectors offer only the methods and modes the scheme's engine reports as
			// supported.
			eeMethod.ValidSelections = scheme.EngineCapabilities.BackupMethodsAsEnum;
			eeMode.ValidSelections = scheme.EngineCapabilities.BackupModesAsEnum;
		}

		/// <summary>
		/// The editor value is a long, so it is narrowed to int before the enum cast.
		/// </summary>
		public BackupMethod BackupMethod { get { return (BackupMethod)(int)eeMethod.Value; } }
		public FrequencyType FrequencyType { get { return setting.FrequencyType; } }

		public override void LoadMe()
		{
			// The background colour is chosen from the instance's frequency type.
			BackColor = FrequencyTypeColor.GetColor(setting.FrequencyType);

			eeMethod.Value = (int)setting.Method;
			eeMode.Value = (int)setting.Mode;
			lblBackupLabel.Text = setting.BackupLabel;

			if (setting.LinkedGenericMedium != null && setting.LinkedGenericMedium.IsPortable)
			{
				// The IsPortable check is what makes this cast valid.
				PortableMedium pm = (PortableMedium)setting.LinkedGenericMedium;
				chkEject.Visible = true;
				chkSwap.Visible = true;
				chkEject.Checked = setting.EjectAfterBackup;
				chkSwap.Checked = setting.IsMediaChange;
				txtLabel.Text = pm.Label;
			}
			else
			{
				chkEject.Visible = false;
				chkSwap.Visible = false;
				txtLabel.Text = setting.BackupPath;
				// ReadOnly is set only in this branch, so it keeps whatever value it already had
				// when the medium is portable.
				txtLabel.ReadOnly = !allowEditBackupPath;
			}
		}

		public override void SaveMe()
		{
			// set the label to the object refered to
			if (setting.LinkedGenericMedium != null && setting.LinkedGenericMedium.IsPortable)
			{
				PortableMedium pm = (PortableMedium)setting.LinkedGenericMedium;
				// The label is written to the linked medium object, not to the instance.
				pm.Label = txtLabel.Text;

				setting.EjectAfterBackup = chkEject.Checked;
				setting.IsMediaChange = chkSwap.Checked;
			}
			else if (allowEditBackupPath)
			{
				// When path editing is not allowed, the text box is not saved for non-portable
				// media.
				setting.BackupPath = txtLabel.Text;
			}

			// Method and mode are saved in every branch.
			setting.Method = (BackupMethod)(int)eeMethod.Value;
			setting.Mode = (BackupMode)(int)eeMode.Value;

			base.SaveMe();
		}

		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			// Only empty text is caught, so whitespace passes. The message is added to the list,
			// and the return value comes from base.ValidateMe.
			if (txtLabel.Text.Length == 0)
			{
				errorStringList.Add(ScheduleInstanceEditor.vsLabelBlank);
			}

			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.chkSwap = new System.Windows.Forms.CheckBox();
			this.txtLabel = new System.Windows.Forms.TextBox();
			this.chkEject = new System.Windows.Forms.CheckBox();
			this.lblBackupLabel = new System.Windows.Forms.Label();
			this.eeMode = new WelmeVio.Windows.Forms.Components.EnumEditor();
			this.eeMethod = new WelmeVio.Windows.Forms.Components.EnumEditor();
			this.SuspendLayout();
			// 
			// chkSwap
			// 
			this.chkSwap.AutoSize = true;
			this.chkSwap.Location = new System.Drawing.Point(460, 5);
			this.chkSwap.Name = "chkSwap";
			this.chkSwap.Size = new System.Drawing.Size(124, 17);
			this.chkSwap.TabIndex = 3;
			this.chkSwap.Text = "Swap before backup";
			this.chkSwap.UseVisualStyleBackColor = true;
			// 
			// txtLabel
			// 
			this.txtLabel.Location = new System.Drawing.Point(120, 3);
			this.txtLabel.Name = "txtLabel";
			this.txtLabel.Size = new System.Drawing.Size(140, 21);
			this.txtLabel.TabIndex = 0;
			// 
			// chkEject
			// 
			this.chkEject.AutoSize = true;
			this.chkEject.Location = new System.Drawing.Point(625, 5);
			this.chkEject.Name = "chkEject";
			this.chkEject.Size = new System.Drawing.Size(114, 17);
			this.chkEject.TabIndex = 4;
			this.chkEject.Text = "Eject after backup";
			this.chkEject.UseVisualStyleBackColor = true;
			// 
			// lblBackupLabel
			// 
			this.lblBackupLabel.AutoSize = true;
			this.lblBackupLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblBackupLabel.Location = new System.Drawing.Point(3, 6);
			this.lblBackupLabel.Name = "lblBackupLabel";
			this.lblBackupLabel.Size = new System.Drawing.Size(78, 13);
			this.lblBackupLabel.TabIndex = 5;
			this.lblBackupLabel.Text = "Backup label";
			// 
			// eeMode
			// 
			this.eeMode.EnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMode";
			this.eeMode.Location = new System.Drawing.Point(360, 3);
			this.eeMode.Name = "eeMode";
			this.eeMode.Size = new System.Drawing.Size(90, 21);
			this.eeMode.TabIndex = 2;
			this.eeMode.ValidSelections = null;
			this.eeMode.Value = 0L;
			// 
			// eeMethod
			// 
			this.eeMethod.EnumTypeName = "WelmeVio.BA.BackupSchemes.BackupMethod";
			this.eeMethod.Location = new System.Drawing.Point(265, 3);
			this.eeMethod.Name = "eeMethod";
			this.eeMethod.Size = new System.Drawing.Size(90, 21);
			this.eeMethod.TabIndex = 1;
			this.eeMethod.ValidSelections = null;
			this.eeMethod.Value = 0L;
			// 
			// ScheduleInstanceEditor
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.lblBackupLabel);
			this.Controls.Add(this.chkEject);
			this.Controls.Add(this.eeMode);
			this.Controls.Add(this.eeMethod);
			this.Controls.Add(this.txtLabel);
			this.Controls.Add(this.chkSwap);
			this.Name = "ScheduleInstanceEditor";
			this.Size = new System.Drawing.Size(777, 27);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
