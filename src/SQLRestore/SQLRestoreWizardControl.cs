/*
 * The host control for the SQL restore wizard. It creates one ServerSelectionContainer, backed by
 * an MSSQL database object, and passes it to all eight steps. The steps therefore share the
 * server, authentication and choices made along the way. Finishing or closing the wizard calls
 * Cleanup on that container.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Wizard;
using WelmeVio.Help;
using HelpKeys = WelmeVio.BA.Help.Keys;

namespace SQLRestore
{
	public class SQLRestoreWizardControl : WizardControlWithHeader
	{
		ServerSelectionContainer serverSelectionContainer;
		private System.ComponentModel.IContainer components = null;

		public SQLRestoreWizardControl()
		{
			// The container is created before InitializeComponent and the steps because every
			// step's constructor takes it.
			serverSelectionContainer =  new ServerSelectionContainer(new WelmeVio.DB.MSSql.MSSqlDb());

			InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl( this, typeof( SQLRestoreWizardControl ) );

			// Steps are added in the order they are shown, from server selection to the final full
			// backup.
			AddStep( new SQLStep1SelectServer( serverSelectionContainer ) );
			AddStep( new SQLStep2SelectBackupType( serverSelectionContainer ) );
			AddStep( new SQLStep3SelectMasterBackupFiles( serverSelectionContainer ) );
			AddStep( new SQLStep4PerformMasterRestore( serverSelectionContainer ) );
			AddStep( new SQLStep5SelectPITBackupFiles( serverSelectionContainer ) );
			AddStep( new SQLStep6SelectBackup( serverSelectionContainer ) );
			AddStep( new SQLStep7PerformRestore( serverSelectionContainer ) );
			AddStep( new SQLStep8FullBackup( serverSelectionContainer ) );

			Ready();

			HeaderImage = Images.ResultImages.GetImage( Images.ResultType.SQLRestore );
			// This runs after Ready(), which is called once all the steps are added.
			currentStep.HelpLink = HelpFactory.GetHelpDictionary().Get( HelpKeys.Restore.Main.sqlPointInTime );

			Form parentForm = FoundParentForm;
			// The close button also becomes the form's cancel button, so the Escape key closes the
			// form.
			if ( parentForm != null )
				parentForm.CancelButton = btnClose;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			this.SuspendLayout();
			// 
			// SQLRestoreWizardControl
			// 
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.BackColor = System.Drawing.Color.Transparent;
			this.Name = "SQLRestoreWizardControl";
			this.Size = new System.Drawing.Size(641, 447);
			this.Finish += new FinishHandler(this.SQLRestoreWizardControl_Finish);
			this.Close += new CloseHandler(this.SQLRestoreWizardControl_Close);
			this.ResumeLayout(false);

		}
		#endregion

		private void SQLRestoreWizardControl_Finish()
		{
			// Finish and Close both clean up the shared container, so either way of leaving the
			// wizard releases it.
			serverSelectionContainer.Cleanup();
		}

		private void SQLRestoreWizardControl_Close()
		{
			serverSelectionContainer.Cleanup();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			if ( FoundParentForm != null )
				FoundParentForm.Close();
		}
	}
}
