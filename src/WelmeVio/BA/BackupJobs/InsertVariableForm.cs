/*
 * Lets the user pick one replaceable variable from a drop-down list and returns it wrapped in
 * percent signs. The constructor fetches the list from BAExecutionDictionary. The Load handler
 * copies that list into the combo box and selects the first entry, and the selection handler then
 * fills the example and description labels. The caller reads Variable once the dialog has closed.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

#endregion // Using Directives

namespace WelmeVio.BA.BackupJobs
{
	[SettingContext("The popup shown when the user is selecting a variable to insert into text. This is used throughout the application", "JS_scripts_var.jpg")]
	public class InsertVariableForm : BannerForm
	{
		#region Constructors
		/// <summary>
		/// Offers post-backup variables for a field that is not a file name, with every source
		/// included.
		/// </summary>
		public InsertVariableForm()
			: this(false, false)
		{
		}

		public InsertVariableForm(bool isPreBackup, bool isPreRuntimeInstance, bool isFileField, bool hasAssociatedBackup)
		{				
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(InsertVariableForm));
			
			// Tell cboVariables what to display for each item
			cboVariable.DisplayMember = "Variable";

			// hasAssociatedBackup switches the runtime-instance and portable-medium variables on
			// or off together, while job variables are always included.
			if (isPreBackup)
			{
				this.variables = BAExecutionDictionary.GetPreBackupVariablesForUI(isFileField, true, hasAssociatedBackup, hasAssociatedBackup);
			}
			else
			{
				this.variables = BAExecutionDictionary.GetPostBackupVariablesForUI(isFileField, true, hasAssociatedBackup, hasAssociatedBackup);
			}
		}

		/// <summary>
		/// Treats the field as not a file name and as having an associated backup, so variables
		/// from all sources are listed.
		/// </summary>
		public InsertVariableForm(bool isPreBackup, bool isPreRuntimeInstance)
			: this(isPreBackup, isPreRuntimeInstance, false, true)
		{
		}
		#endregion // Constructors

		#region Properties

		public string Variable
		{
			get
			{
				// A cancelled dialog or an empty list gives an empty string instead of a variable.
				if (this.DialogResult == DialogResult.Cancel || cboVariable.SelectedIndex < 0)
				{
					return String.Empty;
				}
				else
				{
					ReplaceableVariable var = (ReplaceableVariable)cboVariable.SelectedItem;
					// For example, a variable named DATE is returned as %DATE%.
					return "%" + var.Variable + "%";
				}
			}
		}

        public ReplaceableVariable[] Variables
        {
            get
            {
                return variables;
            }
            // Setting this before the form loads changes what the combo box shows, because the
            // Load handler reads the field. Setting it after loading does not refresh the list.
            set
            {
                this.variables = value;
            }
        }
		#endregion

		#region Private variables
		private ReplaceableVariable[] variables;
		#endregion

		#region Event handlers

		private void cboVariable_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The description still goes to lblDescription, which the designer hides, so only the
			// example value is visible.
			ReplaceableVariable selected = (ReplaceableVariable)cboVariable.SelectedItem;
			lblDescription.Text = selected.Description;
			lblExample.Text = selected.Value;
		}

		private void InsertVariableForm_Load(object sender, EventArgs e)
		{
			foreach (ReplaceableVariable variable in variables)
			{
				cboVariable.Items.Add(variable);
			}

			// Selecting index 0 raises SelectedIndexChanged, which fills the labels on load. With
			// an empty list nothing is selected and the labels stay blank.
			if (variables.Length != 0)
			{
				cboVariable.SelectedIndex = 0;
			}
		}

		#endregion

		#region Designer code

		private Label label1;
		private ComboBox cboVariable;
		private Label lblDescriptionCaption;
		private Label lblExampleCaption;
		private Label lblExample;
		private Label lblDescription;
		private System.ComponentModel.IContainer components;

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
			this.label1 = new Label();
			this.cboVariable = new ComboBox();
			this.lblDescriptionCaption = new Label();
			this.lblExampleCaption = new Label();
			this.lblExample = new Label();
			this.lblDescription = new Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.ForeColor = Color.Navy;
			this.label1.Location = new Point(20, 70);
			this.label1.Name = "label1";
			this.label1.Size = new Size(162, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please select a variable to insert:";
			// 
			// cboVariable
			// 
			this.cboVariable.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboVariable.FormattingEnabled = true;
			this.cboVariable.Location = new Point(20, 90);
			this.cboVariable.Name = "cboVariable";
			this.cboVariable.Size = new Size(275, 21);
			this.cboVariable.TabIndex = 1;
			this.cboVariable.SelectedIndexChanged += new EventHandler(this.cboVariable_SelectedIndexChanged);
			// 
			// lblDescriptionCaption
			// 
			this.lblDescriptionCaption.AutoSize = true;
			this.lblDescriptionCaption.ForeColor = Color.DimGray;
			this.lblDescriptionCaption.Location = new Point(20, 135);
			this.lblDescriptionCaption.Name = "lblDescriptionCaption";
			this.lblDescriptionCaption.Size = new Size(63, 13);
			this.lblDescriptionCaption.TabIndex = 4;
			this.lblDescriptionCaption.Text = "Description:";
			this.lblDescriptionCaption.Visible = false;
			// 
			// lblExampleCaption
			// 
			this.lblExampleCaption.AutoSize = true;
			this.lblExampleCaption.ForeColor = Color.DimGray;
			this.lblExampleCaption.Location = new Point(20, 115);
			this.lblExampleCaption.Name = "lblExampleCaption";
			this.lblExampleCaption.Size = new Size(50, 13);
			this.lblExampleCaption.TabIndex = 2;
			this.lblExampleCaption.Text = "Example:";
			// 
			// lblExample
			// 
			this.lblExample.AutoSize = true;
			this.lblExample.ForeColor = Color.DimGray;
			this.lblExample.Location = new Point(75, 115);
			this.lblExample.Name = "lblExample";
			this.lblExample.Size = new Size(0, 13);
			this.lblExample.TabIndex = 3;
			// 
			// lblDescription
			// 
			this.lblDescription.ForeColor = Color.DimGray;
			this.lblDescription.Location = new Point(90, 135);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new Size(195, 13);
			this.lblDescription.TabIndex = 4;
			this.lblDescription.Visible = false;
			// 
			// InsertVariableForm
			// 
			this.BackColor = Color.White;
			this.ButtonSelection = BannerFormType.OKCancel;
			this.ClientSize = new Size(311, 179);
			this.Controls.Add(this.lblExample);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblExampleCaption);
			this.Controls.Add(this.cboVariable);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblDescriptionCaption);
			this.Description = "Select a variable to insert.";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InsertVariableForm";
			this.Text = "PrineRex - Insert variable";
			this.Title = "Insert variable";
			this.TitlePanelVisible = true;
			this.Load += new EventHandler(this.InsertVariableForm_Load);
			this.Controls.SetChildIndex(this.lblDescriptionCaption, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.cboVariable, 0);
			this.Controls.SetChildIndex(this.lblExampleCaption, 0);
			this.Controls.SetChildIndex(this.lblDescription, 0);
			this.Controls.SetChildIndex(this.lblExample, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// These static defaults repeat the designer texts. Each attribute names the target control
		/// and property, or only a form property when a single name is given.
		/// </summary>
		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Select a variable to insert.";
		
		[TargetedLocalizedSetting("Title")]
		protected static string lsTitle = "Insert variable";

		[TargetedLocalizedSetting("label1", "Text")]
		protected static string lsLabel1Text = "Please select a variable to insert:";
		
		[TargetedLocalizedSetting("lblDescriptionCaption", "Text")]
		protected static string lsLblDescriptionCaptionText = "Description:";

		[TargetedLocalizedSetting("lblExampleCaption", "Text")]
		protected static string lsLblExampleCaptionText = "Example:";

		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "PrineRex - Insert variable";
		
		#endregion
	}
}
