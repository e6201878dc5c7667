/*
 * Hosts the three-step wizard that builds the Exchange backup selection. The constructor creates
 * one ExchangeServerSelections object and hands that same instance to every step, so the steps all
 * fill one shared result, which stays readable from the public field. Finish and Close both end
 * the hosting form, with OK or Cancel as its result.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Wizard;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
	public class ExchangeWizardControl : WizardControlWithHeader
	{
        public ExchangeServerSelections serverSelections;
		private System.ComponentModel.IContainer components;

        #region Constructors
        public ExchangeWizardControl()
		{
			InitializeComponent();

        	WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardControl));
	
			//Override default
			SideBarVisible = false;

			//Initialize Wizard
			serverSelections = new ExchangeServerSelections();

			//Add steps
            AddStep(new ExchangeWizardStep1(serverSelections));
            AddStep(new ExchangeWizardStep2(serverSelections));
            AddStep(new ExchangeWizardStep3(serverSelections));
 
			//Finalize
			this.Ready();
		}
		#endregion

		#region Private Properties
		/// <summary>
		/// Relies on the AddStep order in the constructor: index 1 is the second step added, the
		/// ExchangeWizardStep2 instance.
		/// </summary>
		internal WizardStep Step2
		{
			get { return stepList[1]; }
		}
		#endregion		

        #region Dispose
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeWizardControl));
			this.SuspendLayout();
			// 
			// Wizard
			// 
			this.DescriptionVisible = false;
			this.HeaderImage = ((System.Drawing.Image)(resources.GetObject("$this.HeaderImage")));
			this.HeaderImageLocation = System.Windows.Forms.DockStyle.Left;
			this.HeaderPanelHeight = 25;
			this.Name = "ExchangeWizardControl";
			this.SideBarVisible = false;
			this.Size = new System.Drawing.Size(588, 368);
			this.Finish += new WelmeVio.Windows.Forms.Wizard.FinishHandler(this.ExchangeWizardControl_Finish);
			this.Close += new WelmeVio.Windows.Forms.Wizard.CloseHandler(this.ExchangeWizardControl_Close);
			this.ResumeLayout(false);

		}
		#endregion
       
		private void ExchangeWizardControl_Close()
		{
			Form currentForm  = this.FindForm();
			currentForm.DialogResult = DialogResult.Cancel;
			currentForm.Close();
		}

		private void ExchangeWizardControl_Finish()
		{
			Form currentForm   = this.FindForm();
			// Setting DialogResult before Close lets whoever opened the form tell finishing apart
			// from cancelling.
			currentForm.DialogResult = DialogResult.OK;	
			currentForm.Close();
		}
	}
}
