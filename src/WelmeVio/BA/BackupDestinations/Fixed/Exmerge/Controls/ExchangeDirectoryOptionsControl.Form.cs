/*
 * Edits the destination path and grouping method of an ExchangeMailboxDirectory as a settings
 * panel. The constructor builds the designer controls, applies the localized strings that the
 * static constructor loaded, and then fills the grouping list. LoadMe copies the held setting into
 * the path box and combo box. SaveMe writes them back through SaveSettings, which can also write
 * into another instance. Any change to either control sets HasChanged, including the assignments
 * made in code during construction and loading.
 */
using System;
using System.Windows.Forms;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Exmerge.Controls
{
	[SettingContext("Exchange mailbox destination options, used in wizard and when editing an Exmerge job", "Exch_dirset.jpg")]
	public sealed class ExchangeDirectoryOptionsControl : SettingContainer, ISaveLoadableEndPoint
	{
		/// <summary>
		/// Held from construction: LoadMe reads it and SaveMe writes into it.
		/// </summary>
		private ExchangeMailboxDirectory setting;

		/// <summary>
		/// Chains to the main constructor so both paths build, localize and populate the controls
		/// the same way.
		/// </summary>
		public ExchangeDirectoryOptionsControl()
			: this(null)
		{
		}

		public ExchangeDirectoryOptionsControl(ExchangeMailboxDirectory setting)
		{
			this.setting = setting;
			// Must come first: LocalizeControl and PopulateGroupingComboBox work on the controls
			// this creates, and calling them earlier would hit null fields.
			InitializeComponent();
			Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeDirectoryOptionsControl));
			PopulateGroupingComboBox();
		}

		/// <summary>
		/// Runs before any instance constructor, so the localized strings are loaded before
		/// LocalizeControl uses them.
		/// </summary>
		static ExchangeDirectoryOptionsControl()
		{
			Globalization.LocalizedSettings.Load(typeof(ExchangeDirectoryOptionsControl));
		}

		/// <summary>
		/// Item order must match the GroupingMethod values, because LoadMe and SaveSettings convert
		/// between SelectedIndex and the enum by a plain cast.
		/// </summary>
		private void PopulateGroupingComboBox()
		{
			groupingComboBox.Items.Clear();
			groupingComboBox.Items.Insert(0, Globalization.LocalizedEnums.ToString(GroupingMethod.None));
			groupingComboBox.Items.Insert(1, Globalization.LocalizedEnums.ToString(GroupingMethod.Monthly));
			groupingComboBox.Items.Insert(2, Globalization.LocalizedEnums.ToString(GroupingMethod.Quarterly));
			groupingComboBox.Items.Insert(3, Globalization.LocalizedEnums.ToString(GroupingMethod.Yearly));
			// The change handler is already wired by InitializeComponent, so this also sets
			// HasChanged.
			groupingComboBox.SelectedIndex = 0;
		}

		public ExpandableSettingControl ToExpandableControl(string helpLink) 
		{
			// Wraps this panel in an expandable section titled with the localized lsOptionsTitle.
			return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Top, helpLink);
		}

		/// <summary>
		/// Needs a non-null setting; the parameterless constructor leaves it null.
		/// </summary>
		public override void LoadMe()
		{
			// Loading always enables the panel, whatever state it was in before.
			this.Enabled = true;

			// These assignments raise the change handlers, which set HasChanged.
			this.txtPath.Text = setting.DestinationPath;
			// The cast relies on the item order set in PopulateGroupingComboBox. An enum value
			// outside 0 to 3 makes SelectedIndex throw ArgumentOutOfRangeException.
			this.groupingComboBox.SelectedIndex = (int)setting.GroupingMethod;

			base.LoadMe();
		}

		/// <summary>
		/// Writes into the object passed in, not the field, so the values can be saved to another
		/// instance.
		/// </summary>
		public void SaveSettings(ExchangeMailboxDirectory setting)
		{
			// SelectedIndex is not -1 here. PopulateGroupingComboBox selects item 0, and the
			// DropDownList style lets the user choose only existing items, so the cast always gets
			// 0 to 3.
			setting.GroupingMethod = (GroupingMethod)this.groupingComboBox.SelectedIndex;
			// The text is stored as it stands in the box, including any variables inserted with
			// the Insert variable button.
			setting.DestinationPath = this.txtPath.Text;
		}

		public override void SaveMe()
		{
			// Copies the controls into the held setting before the base class finishes the save.
			SaveSettings(this.setting);
			base.SaveMe();
		}

		private void btnBrowseLocal_Click(object sender, EventArgs e)
		{
			FolderBrowser browser = new FolderBrowser(SpecialFolderType.MyComputer, "Please select a destination directory for your Exchange backups.");
			browser.Show(this);
			// An empty path leaves the current text unchanged.
			if (browser.Path != string.Empty)
			{
				this.txtPath.Text = browser.Path;
				// Moves the caret to the end, so a later Insert variable click appends after the
				// chosen folder instead of being moved there by the zero-caret rule.
				this.txtPath.SelectionStart = this.txtPath.Text.Length;
			}
		}

		private void btnInsertVariable_Click(object sender, EventArgs e)
		{
			InsertVariableForm form = new InsertVariableForm(true, true);
			if (form.ShowDialog() == DialogResult.OK)
			{
				// A caret at 0 is moved to the end so the variable is appended, even if the user
				// placed it at the start on purpose.
				if (this.txtPath.SelectionStart == 0)
				{
					this.txtPath.SelectionStart = this.txtPath.Text.Length;
				}
				this.txtPath.InsertText(form.Variable);
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			form.Dispose();
		}

		private void txtPath_TextChanged(object sender, EventArgs e)
		{
			// Typing, browsing and inserting variables all reach this handler through TextChanged,
			// so each of them marks the panel as edited.
			this.HasChanged = true;
		}

		private void groupingComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Fires for the user's choices and also for the assignments made in
			// PopulateGroupingComboBox and LoadMe.
			this.HasChanged = true;
		}

		private void txtPath_Leave(object sender, EventArgs e)
		{
		}

		#region Windows.Forms Components

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer code in this class never assigns components, so the null check keeps
			// disposal from failing.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblPath = new System.Windows.Forms.Label();
            this.btnBrowseLocal = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.txtPath = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.btnInsertVariable = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.groupingMethodDescriptionLabel = new System.Windows.Forms.Label();
            this.groupingComboBox = new System.Windows.Forms.ComboBox();
            this.groupingMethodLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(0, 5);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(80, 13);
            this.lblPath.TabIndex = 7;
            this.lblPath.Text = "Directory path:";
            // 
            // btnBrowseLocal
            // 
            this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnBrowseLocal.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBrowseLocal.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnBrowseLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseLocal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseLocal.Location = new System.Drawing.Point(245, 24);
            this.btnBrowseLocal.Name = "btnBrowseLocal";
            this.btnBrowseLocal.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseLocal.TabIndex = 9;
            this.btnBrowseLocal.Text = "...";
            this.btnBrowseLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnBrowseLocal.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowseLocal.UseVisualStyleBackColor = true;
            this.btnBrowseLocal.Click += new System.EventHandler(this.btnBrowseLocal_Click);
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(15, 25);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(225, 21);
            this.txtPath.TabIndex = 8;
            this.txtPath.Validator.Converters.ConvertFromMappedToUNC = true;
            this.txtPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtPath.Validator.DisableBypassOnFail = true;
            this.txtPath.Validator.FieldDescription = "Mailbox directory path";
            this.txtPath.Validator.Validators.RequireContent = true;
            this.txtPath.Validator.Validators.RequireNonVirtualPath = true;
            this.txtPath.Validator.Validators.RequireValidPath = true;
            this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
            this.txtPath.Leave += new System.EventHandler(this.txtPath_Leave);
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(275, 24);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(101, 23);
            this.btnInsertVariable.TabIndex = 10;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // groupingMethodDescriptionLabel
            // 
            this.groupingMethodDescriptionLabel.AutoSize = true;
            this.groupingMethodDescriptionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.groupingMethodDescriptionLabel.Location = new System.Drawing.Point(20, 120);
            this.groupingMethodDescriptionLabel.Name = "groupingMethodDescriptionLabel";
            this.groupingMethodDescriptionLabel.Size = new System.Drawing.Size(300, 13);
            this.groupingMethodDescriptionLabel.TabIndex = 13;
            this.groupingMethodDescriptionLabel.Text = "Grouping allows you to keep your pst files under the 2GB limit";
            // 
            // groupingComboBox
            // 
            this.groupingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupingComboBox.FormattingEnabled = true;
            this.groupingComboBox.Location = new System.Drawing.Point(15, 95);
            this.groupingComboBox.Name = "groupingComboBox";
            this.groupingComboBox.Size = new System.Drawing.Size(355, 21);
            this.groupingComboBox.TabIndex = 12;
            this.groupingComboBox.SelectedIndexChanged += new System.EventHandler(this.groupingComboBox_SelectedIndexChanged);
            // 
            // groupingMethodLabel
            // 
            this.groupingMethodLabel.AutoSize = true;
            this.groupingMethodLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupingMethodLabel.Location = new System.Drawing.Point(0, 75);
            this.groupingMethodLabel.Name = "groupingMethodLabel";
            this.groupingMethodLabel.Size = new System.Drawing.Size(93, 13);
            this.groupingMethodLabel.TabIndex = 11;
            this.groupingMethodLabel.Text = "Grouping method:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Brown;
            this.label1.Location = new System.Drawing.Point(15, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(326, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "This directory should be empty, and used only for mailbox backups";
            // 
            // ExchangeDirectoryOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupingMethodDescriptionLabel);
            this.Controls.Add(this.groupingComboBox);
            this.Controls.Add(this.groupingMethodLabel);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.btnBrowseLocal);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.btnInsertVariable);
            this.Name = "ExchangeDirectoryOptionsControl";
            this.Size = new System.Drawing.Size(520, 152);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		#endregion

		/// <summary>
		/// Each path names a control and property to localize; the defaults repeat the designer
		/// text.
		/// </summary>
		[Globalization.TargetedLocalizedSetting(new string[] { "txtPath", "Validator", "FieldDescription" })]
		private static string lsTxtPathValidatorFieldDescription = "Mailbox directory path";
		[Globalization.TargetedLocalizedSetting(new string[] { "lblPath", "Text" })]
		private static string lsLblPathText = "Directory path:";
		[Globalization.TargetedLocalizedSetting(new string[] { "btnBrowseLocal", "Text" })]
		private static string lsBtnBrowseLocalText = "...";
		[Globalization.TargetedLocalizedSetting(new string[] { "btnInsertVariable", "Text" })]
		private static string lsBtnInsertVariableText = "&Insert variable...";
		[Globalization.TargetedLocalizedSetting(new string[] { "groupingMethodDescriptionLabel", "Text" })]
		private static string lsGroupingMethodDescriptionLabelText = "Grouping allows you to keep your pst files under the 2GB limit";
		[Globalization.TargetedLocalizedSetting(new string[] { "groupingMethodLabel", "Text" })]
		private static string lsGroupingMethodLabelText = "Grouping method:";
		[Globalization.TargetedLocalizedSetting(new string[] { "label1", "Text" })]
		private static string lsLabel1Text = "This directory should be empty, and used only for mailbox backups";
		[Globalization.LocalizedSetting]
		private static string vsVirtualPath = "Please select a non-virtual path, either drive-rooted or UNC";
		/// <summary>
		/// Public so it can be used outside this class, and used here as the section title in
		/// ToExpandableControl.
		/// </summary>
		[Globalization.LocalizedSetting]
		public static string lsOptionsTitle = "Mailbox directory options";
		[Globalization.LocalizedSetting]
		private static string vsBlankPath = "The mailbox directory path cannot be blank";
        private System.Windows.Forms.Label lblPath;
        private CortexButton btnBrowseLocal;
        /// <summary>
        /// Its Validator settings in InitializeComponent require a non-empty, valid, non-virtual
        /// path and apply converters to the text.
        /// </summary>
        private TextBoxWithInsert txtPath;
        private CortexButton btnInsertVariable;
        private System.Windows.Forms.Label groupingMethodDescriptionLabel;
        /// <summary>
        /// Its items and their order come from PopulateGroupingComboBox, not the designer, which
        /// keeps the index-to-enum casts in LoadMe and SaveSettings matched.
        /// </summary>
        private System.Windows.Forms.ComboBox groupingComboBox;
        private System.Windows.Forms.Label groupingMethodLabel;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.IContainer components;
	}
}
