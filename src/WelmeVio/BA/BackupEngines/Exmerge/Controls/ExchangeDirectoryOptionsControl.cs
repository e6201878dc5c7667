/*
 * Edits an ExchangeMailboxDirectory setting for an Exmerge job: the mailbox destination path and
 * the pst grouping method. The constructor stores the setting and engine, builds the designer
 * controls, applies localized strings and fills the grouping list. LoadMe then copies the setting
 * into the controls, and SaveMe writes them back through SaveSettings. The path box validator
 * requires content and a valid, non-virtual path, converts mapped drives to UNC and appends a
 * trailing slash. The browse and insert-variable buttons edit the path text, and each text or
 * grouping change marks the container as changed.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
	[SettingContext("Exchange mailbox destination options, used in wizard and when editing an Exmerge job", "Exch_dirset.jpg")]
	[IgnoreLocalizedSettings]
	public sealed class ExchangeDirectoryOptionsControl : SettingContainer
	{
		[TargetedLocalizedSetting("txtPath", "Validator", "FieldDescription")]
		private static string lsTxtPathValidatorFieldDescription = "Mailbox directory path";
		[TargetedLocalizedSetting("lblPath", "Text")]
		private static string lsLblPathText = "Directory path:";
		[TargetedLocalizedSetting("btnBrowseLocal", "Text")]
		private static string lsBtnBrowseLocalText = "...";
		[TargetedLocalizedSetting("btnInsertVariable", "Text")]
		private static string lsBtnInsertVariableText = "&Insert variable...";
		[TargetedLocalizedSetting("groupingMethodDescriptionLabel", "Text")]
		private static string lsGroupingMethodDescriptionLabelText = "Grouping allows you to keep your pst files under the 2GB limit";
		[TargetedLocalizedSetting("groupingMethodLabel", "Text")]
		private static string lsGroupingMethodLabelText = "Grouping method:";
		[TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "This directory should only be used for this job's mailbox backups";
		/// <summary>
		/// Not bound to a control by name; the constructor puts it into the grouping description
		/// only when the engine uses the Exbackup wrapper.
		/// </summary>
		[LocalizedSetting]
		private static string lsAlternateGroupingMethodDescriptionLabelText = "Grouping allows you to manage your pst files";

		[LocalizedSetting]
		private static string vsVirtualPath = "Please select a non-virtual path, either drive-rooted or UNC";
		[LocalizedSetting]
		public static string lsOptionsTitle = "Mailbox backup options";
		[LocalizedSetting]
		private static string vsBlankPath = "The mailbox directory path cannot be blank";
		[LocalizedSetting]
		private static string lsFolderBrowserText= "Please select a destination directory for your Exchange backups.";

		private System.Windows.Forms.Label lblPath;
		private CortexButton btnBrowseLocal;
		private TextBoxWithInsert txtPath;
		private CortexButton btnInsertVariable;

		/// <summary>
		/// The object this control loads from in LoadMe and saves to in SaveMe; it is null when the
		/// control is built through the parameterless constructor.
		/// </summary>
		ExchangeMailboxDirectory setting;
		private System.Windows.Forms.Label groupingMethodDescriptionLabel;
		private System.Windows.Forms.ComboBox groupingComboBox;
		private System.Windows.Forms.Label groupingMethodLabel;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Read only in the constructor, to choose the grouping description text.
		/// </summary>
		ExmergeEngine engine;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Loads localized overrides for the static string fields once, before any instance applies
		/// them through LocalizeControl.
		/// </summary>
		static ExchangeDirectoryOptionsControl()
		{
			LocalizedSettings.Load(typeof(ExchangeDirectoryOptionsControl));
		}

		/// <summary>
		/// Required designer constructor.
		/// </summary>
		public ExchangeDirectoryOptionsControl() : this(null, null)
		{
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ExchangeDirectoryOptionsControl(ExchangeMailboxDirectory setting, ExmergeEngine engine)
		{
			this.setting = setting;
			this.engine = engine;

			// Requies the Designer
			InitializeComponent();

			// Must follow InitializeComponent, because the targeted settings are applied to child
			// controls by name, and those controls exist only after it runs.
			LocalizedSettings.LocalizeControl(this,typeof (ExchangeDirectoryOptionsControl));

            // Runs after localization so the list is filled with the localized enum display names;
            // the designer adds no items.
            this.PopulateGroupingComboBox();

			// The parameterless constructor passes a null engine, and this check keeps that path
			// from failing. With the Exbackup wrapper, the description drops the 2GB wording and
			// is drawn in gray instead of the designer's brown.
			if (engine != null && engine.WrapperImplementation == WrapperImplementation.ExbackupWrapper)
			{
				this.groupingMethodDescriptionLabel.Text = lsAlternateGroupingMethodDescriptionLabelText;
				this.groupingMethodDescriptionLabel.ForeColor = System.Drawing.Color.DimGray;
			}
		}

		private void PopulateGroupingComboBox()
		{
			// Item positions must match the GroupingMethod numeric values, because LoadMe and
			// SaveSettings cast between the enum and SelectedIndex: None 0, Monthly 1, Quarterly 2,
			// Yearly 3.
			this.groupingComboBox.Items.Clear();
			this.groupingComboBox.Items.Insert(0, LocalizedEnums.ToString(GroupingMethod.None));
            this.groupingComboBox.Items.Insert(1, LocalizedEnums.ToString(GroupingMethod.Monthly));
			this.groupingComboBox.Items.Insert(2, LocalizedEnums.ToString(GroupingMethod.Quarterly));
			this.groupingComboBox.Items.Insert(3, LocalizedEnums.ToString(GroupingMethod.Yearly));
			this.groupingComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Wraps this control in an expandable section titled with lsOptionsTitle; the help link is
		/// passed through unchanged.
		/// </summary>
		public ExpandableSettingControl ToExpandableControl (string helpLink)
		{
			return ExpandableSettingControl.Create (this, lsOptionsTitle, true, PositionPriority.ExpandsBelow, helpLink);
		}

		#region Data Control Interface
		public override void LoadMe ()
		{
			this.Enabled = true;

			this.txtPath.Text = this.setting.DestinationPath;
			// The enum value is used directly as the list index, so a value outside 0 to 3 makes
			// SelectedIndex throw ArgumentOutOfRangeException. Both assignments raise the change
			// events wired to HasChangedHandler.
			this.groupingComboBox.SelectedIndex = (int) this.setting.GroupingMethod;

			base.LoadMe ();
		}

		/// <summary>
		/// Takes the target as a parameter, so a caller can write the current control values into
		/// any ExchangeMailboxDirectory; SaveMe passes the one given at construction. For example,
		/// index 2 is stored as GroupingMethod.Quarterly.
		/// </summary>
		public void SaveSettings (ExchangeMailboxDirectory setting)
		{
			setting.GroupingMethod = (GroupingMethod) this.groupingComboBox.SelectedIndex;
			setting.DestinationPath = txtPath.Text;
		}

		public override void SaveMe ()
		{
			this.SaveSettings (setting);

			base.SaveMe ();
		}
		#endregion

		#region Dispose function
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
		#endregion

		#region Designer initializer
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
			this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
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
			this.txtPath.TextChanged += new System.EventHandler(this.HasChangedHandler);
			// 
			// btnInsertVariable
			// 
			this.btnInsertVariable.AutoSize = true;
			this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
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
			this.groupingMethodDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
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
			this.groupingComboBox.SelectedIndexChanged += new System.EventHandler(this.HasChangedHandler);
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
			this.label1.Text = "This directory should only be used for this job\'s mailbox backups";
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
			this.Size = new System.Drawing.Size(520, 151);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event handlers
		private void btnBrowseLocal_Click(object sender, System.EventArgs e)
		{
			FolderBrowser fb = new FolderBrowser (SpecialFolderType.Path, lsFolderBrowserText);
			fb.Show (this);
			
			// An empty Path counts as no selection and leaves the text box untouched. Otherwise
			// the caret moves to the end, so a later variable insert appends to the path.
			if (fb.Path != string.Empty)
			{
				this.txtPath.Text = fb.Path;
				this.txtPath.SelectionStart = this.txtPath.Text.Length;
			}
		}

		private void btnInsertVariable_Click(object sender, System.EventArgs e)
		{
			WelmeVio.BA.BackupJobs.InsertVariableForm form = new WelmeVio.BA.BackupJobs.InsertVariableForm(true, true);
			if(form.ShowDialog() == DialogResult.OK)
			{
				// A caret at 0 is moved to the end so the variable is appended. For example, with
				// text D:\Backups\ and the caret at 0, the variable lands after the trailing
				// slash; a caret anywhere else inserts the variable at that position.
				if(this.txtPath.SelectionStart == 0)
				{
					this.txtPath.SelectionStart = this.txtPath.Text.Length;
				}
				this.txtPath.InsertText((form).Variable);
			}

			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// after both OK and cancel.
			form.Dispose();
		}

		/// <summary>
		/// Shared by the path TextChanged and grouping SelectedIndexChanged events, so the
		/// programmatic assignments in LoadMe also set HasChanged.
		/// </summary>
		private void HasChangedHandler(object sender, EventArgs e)
		{
			HasChanged = true;
		}
		#endregion
	}
}
