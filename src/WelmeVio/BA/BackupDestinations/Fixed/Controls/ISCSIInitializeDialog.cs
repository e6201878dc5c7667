/*
 * Dialog that asks the user whether to initialize an iSCSI target with GPT or MBR and shows the
 * target's capacity in terabytes. A static constructor loads the localized settings, and each
 * instance constructor applies them, then fills the capacity placeholder in the label text. After
 * the dialog closes, the caller reads InitializeWithGPT to get the choice.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls {
	[SettingContext("Text displayed on the Initialize iSCSI target dialog", "FTP_set_test.jpg")]
	public class ISCSIInitializeDialog : BannerForm {
		#region Localized Settings
		[TargetedLocalizedSetting(new string[] { "Title" })]
		private static string lsTitle = "Initialize iSCSI Target";
		[TargetedLocalizedSetting(new string[] { "Text" })]
		private static string lsText = "PrineRex - iSCSI";
		[TargetedLocalizedSetting(new string[] { "Description" })]
		private static string lsDescription = "Please select the initialization method";

		[TargetedLocalizedSetting(new string[] { "radioGPT", "Text" })]
		private static string lsRadioGPTText = "Initialize the target utilizing the full capacity.\r\nRestore/Recovery available on new Operating Systems only.";
		[TargetedLocalizedSetting(new string[] { "radioMBR", "Text" })]
		private static string lsRadioMBRText = "Initialize the target utilizing only 2 TB.\r\nRestore/Recovery available with most Operating Systems.";

		[TargetedLocalizedSetting(new string[] { "label1", "Text" })]
		[LocalizedSettingVerification(1, new string[] { })]
		private static string lsLabel1Text = "The selected target has a capacity of {0:F2} TB and must be initialized before it can be used with PrineRex.\r\n\r\nPlease note that not all Operating Systems support devices with a capacity greater than 2 TB.";
		[LocalizedSettingAttribute]
		protected static string lslabel1 = "The selected target has a capacity of {0:F2} TB and must be initialized before it can be used with PrineRex.\r\n\r\nPlease note that not all Operating Systems support devices with a capacity greater than 2 TB.";
		#endregion

		private ISCSI iscsi;

		private IContainer components;
		private Label label1;
		private RadioButton radioMBR;
		private RadioButton radioGPT;

		#region Constructors

		/// <summary>
		/// Runs once before the type is first used, so the settings load always precedes any
		/// constructor's LocalizeControl call.
		/// </summary>
		static ISCSIInitializeDialog() {
			LocalizedSettings.Load(typeof(ISCSIInitializeDialog));
		}

		public ISCSIInitializeDialog() {
			this.InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(ISCSIInitializeDialog));
			this.label1.Text = string.Format(ISCSIInitializeDialog.lslabel1, 3);
		}

		public ISCSIInitializeDialog(ISCSI iscsi) {
			this.InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(ISCSIInitializeDialog));

			this.iscsi = iscsi;
			// The raw byte count is divided by 2^40 and shown with {0:F2}; for example,
			// 2199023255552 bytes gives 2.00 TB, and 3298534883328 gives 3.00 TB.
			float sizeInTerabytes = (float)iscsi.GetRawSize();
			float bytesPerTerabyte = 1099511627776f;
			sizeInTerabytes /= bytesPerTerabyte;

			// This runs after LocalizeControl, so the label ends with the formatted capacity
			// rather than the raw placeholder text.
			label1.Text = string.Format(ISCSIInitializeDialog.lslabel1, sizeInTerabytes);
		}
		#endregion

		/// <summary>
		/// True if the user choose to initialize the disk using the GPT standard.
		/// </summary>
		public bool InitializeWithGPT {
			// MBR starts checked, so this is false unless the user selects GPT; the two radio
			// buttons share a container, so only one can be checked.
			get {
				return this.radioGPT.Checked;
			}
		}

		#region Dispose

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// radioMBR is set to Checked here, which makes MBR the default choice.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ISCSIInitializeDialog));
			this.label1 = new Label();
			this.radioMBR = new RadioButton();
			this.radioGPT = new RadioButton();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new Point(11, 73);
			this.label1.Name = "label1";
			this.label1.Size = new Size(415, 39);
			this.label1.TabIndex = 2007;
			this.label1.Text = "The selected target has a capacity of {0:F2} TB and must be initialized before it can be used with PrineRex.\r\n\r\nPlease note that not all Operating Systems support devices with a capacity greater than 2 TB.";
			// 
			// radioMBR
			// 
			this.radioMBR.AutoSize = true;
			this.radioMBR.Checked = true;
			this.radioMBR.Location = new Point(12, 115);
			this.radioMBR.Name = "radioMBR";
			this.radioMBR.Size = new Size(305, 30);
			this.radioMBR.TabIndex = 2008;
			this.radioMBR.TabStop = true;
			this.radioMBR.Text = "Initialize the target utilizing only 2 TB.\r\nRestore/Recovery available with most Operating Systems.";
			this.radioMBR.UseVisualStyleBackColor = true;
			// 
			// radioGPT
			// 
			this.radioGPT.AutoSize = true;
			this.radioGPT.Location = new Point(12, 162);
			this.radioGPT.Name = "radioGPT";
			this.radioGPT.Size = new Size(317, 30);
			this.radioGPT.TabIndex = 2009;
			this.radioGPT.Text = "Initialize the target utilizing the full capacity.\r\nRestore/Recovery available on new Operating Systems only.";
			this.radioGPT.UseVisualStyleBackColor = true;
			// 
			// ISCSIInitializeDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ButtonSelection = BannerFormType.OKCancel;
			this.ClientSize = new Size(437, 272);
			this.Controls.Add(this.radioGPT);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.radioMBR);
			this.Description = "Please select the initialization method";
			this.Name = "ISCSIInitializeDialog";
			this.Text = "PrineRex - iSCSI";
			this.Title = "Initialize iSCSI Target";
			this.Controls.SetChildIndex(this.radioMBR, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.radioGPT, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
