using System;
using WelmeVio.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard;
using IDesign.Threading;
using System.ComponentModel;

namespace SQLRestore
{
    /// <summary>
    /// Step 7 of the PrineRex SQL restore wizard, where the actual restore takes place.
    /// </summary>
    /// <history>
    /// PrineRex 3
    /// </history>
    [SettingContext("Step 4 of the SQL restore wizard, which confirms which databases are going to be restored, and allows the user to begin the actual restore", "SQLrw_rest.jpg")]
    public class SQLStep7PerformRestore : WizardStep
    {
        #region Dynamic Settings

        [IgnoreTargetedLocalizedSetting("HelpLink")]
        protected static string lsHelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";
        [TargetedLocalizedSetting("startRestoreButton", "Text")]
        protected static string lsStartRestoreButtonText = "&Start restore";
        [TargetedLocalizedSetting("endRestoreButton", "Text")]
        protected static string lsEndRestoreButtonText = "Cancel restore";
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Click Start restore to begin restoring your databases";
        [TargetedLocalizedSetting("Heading")]
        protected static string lsHeading = "Restore selected databases";
        [TargetedLocalizedSetting("StepName")]
        protected static string lsStepName = "Perform restore";
        #endregion

        #region Fields

        private bool restored = false;
        private CortexButton startRestoreButton;
        private CortexButton endRestoreButton;
        private bool cancelled = false;
        private ServerSelectionContainer serverSelectionContainer;
        private ActivityMonitor activityMonitor1;
        private Separator separator1;
        private bool switchToNextIsAllowed;
        private IContainer components;
        #endregion

        #region Properties
        ///<summary>
        ///Gets a value which indicates this step should be skipped over, if the previous step skipped.  Default: <c>false</c>.
        ///</summary>
        public override bool SkipOver
        {
            get
            {
                return serverSelectionContainer.SkipPITRecovery;
            }
        }
		#endregion

        #region Constructors
        ///<summary>
        ///Initializes a new instance of the <see cref="SQLRestore.SQLStep7PerformRestore" /> class.
        ///</summary>
        ///<param name="serverSelectionContainer">The <see cref="ServerSelectionContainer" /> object to connect with.</param>
        public SQLStep7PerformRestore(ServerSelectionContainer serverSelectionContainer)
            : base()
		{
			//this should always be the first thing that we do in our constructor, to set the control properties as defined in the service
			InitializeComponent();

			//apply the settings for this class, after the designer has initialized itself, and before any other action
			LocalizedSettings.LocalizeControl(this, typeof(SQLStep7PerformRestore));
			
			//Update the Help.  This is not done in the designer, to ensure Dynamic Settings can update it.
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

            this.serverSelectionContainer = serverSelectionContainer;
		}
        #endregion

        #region Methods

        /// <summary>
        /// Creates the activity monitor, and binds it to the activity of the server selection container
        /// </summary>
        private void CreateActivityMonitor()
        {
            this.SuspendLayout();
            if (this.activityMonitor1 != null)
            {
                this.activityMonitor1.Visible = false;
                this.Controls.Remove(activityMonitor1);
            }

            this.activityMonitor1 = new ActivityMonitor();
            this.activityMonitor1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this.activityMonitor1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.activityMonitor1.GroupSubActivities = true;
            this.activityMonitor1.Location = new System.Drawing.Point(0, 0);
            this.activityMonitor1.Margin = new System.Windows.Forms.Padding(0);
            this.activityMonitor1.Name = "activityMonitor1";
            this.activityMonitor1.Size = new System.Drawing.Size(this.separator1.Width, this.separator1.Location.Y - 1);
            this.activityMonitor1.TabIndex = 0x7e0;
            this.Controls.Add(this.activityMonitor1);
            this.ResumeLayout(false);

            this.serverSelectionContainer.GenerateActivities();
            this.activityMonitor1.BindToActivity(this.serverSelectionContainer.Activities);
        }

        /// <summary>
        /// This method is called when the user navigates to this wizard step.
        /// </summary>
        /// <param name="action">The action that the user took to navigate to this wizard step.</param>
        public override void WizardGotFocus(WizardAction action)
        {
            if(this.Parent is WizardControl)
            {
                (this.Parent as WizardControl).WizardButtonChangingEnabledState += new System.EventHandler<WizardButtonChangingEnabledStateEventArgs>(this.OnWizardButtonChangingEnabledState);
            }

            base.WizardGotFocus (action);

			if (restored)				//if we have restored
			{
				base.OnRequestButtonsDisable(WizardAction.Back);
			}

			if (action == WizardAction.Next)
			{
                base.OnRequestButtonsDisable(WizardAction.Next);
				//enable our start restore button
                this.startRestoreButton.Enabled = (this.serverSelectionContainer.SQLRestorePairs.Length != 0);

                //Create the activity monitor to show progress.
                this.CreateActivityMonitor();
			}

            UpdateNextButton();
        }

        /// <summary>
        /// This method is called when the user navigates away from this wizard step.
        /// </summary>
        /// <param name="action">The action the user took to navigate away from this wizard step.</param>
        public override void WizardLostFocus(WizardAction action)
        {
            if (this.Parent is WizardControl)
            {
                (this.Parent as WizardControl).WizardButtonChangingEnabledState -= new System.EventHandler<WizardButtonChangingEnabledStateEventArgs>(this.OnWizardButtonChangingEnabledState);
            }

            if (action == WizardAction.Back)
			{
				base.OnRequestButtonsEnable(WizardAction.Next);		//make sure we enable the next button again, as it is disabled only on this step
			}

			base.WizardLostFocus (action);
		}

        /// <summary>
        /// Returns a value indicating whether or not the wizard may move to the next step.
        /// </summary>
        /// <returns>True if the wizard can move to the next step, false otherwise.</returns>
        public override bool QueryMoveNext()
        {
            if(!this.switchToNextIsAllowed)
            {
                return false;
            }
            return base.QueryMoveNext();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.startRestoreButton = new CortexButton();
            this.endRestoreButton = new CortexButton();
            this.separator1 = new Separator();
            this.SuspendLayout();
            // 
            // startRestoreButton
            // 
            this.startRestoreButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.startRestoreButton.AutoSize = true;
            this.startRestoreButton.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.startRestoreButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.startRestoreButton.Enabled = false;
            this.startRestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.startRestoreButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.startRestoreButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.startRestoreButton.Location = new System.Drawing.Point(458, 258);
            this.startRestoreButton.Name = "startRestoreButton";
            this.startRestoreButton.Size = new System.Drawing.Size(87, 23);
            this.startRestoreButton.TabIndex = 2008;
            this.startRestoreButton.Text = "&Start restore";
            this.startRestoreButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.startRestoreButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.startRestoreButton.UseVisualStyleBackColor = true;
            this.startRestoreButton.Click += new System.EventHandler(this.startRestoreButton_Click);
            // 
            // endRestoreButton
            // 
            this.endRestoreButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.endRestoreButton.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.endRestoreButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.endRestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.endRestoreButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.endRestoreButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.endRestoreButton.Location = new System.Drawing.Point(408, 306);
            this.endRestoreButton.Name = "endRestoreButton";
            this.endRestoreButton.Size = new System.Drawing.Size(137, 23);
            this.endRestoreButton.TabIndex = 2009;
            this.endRestoreButton.Text = "Cancel restore";
            this.endRestoreButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.endRestoreButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.endRestoreButton.UseVisualStyleBackColor = true;
            this.endRestoreButton.Visible = false;
            this.endRestoreButton.Click += new System.EventHandler(this.endRestoreButton_Click);
            // 
            // separator1
            // 
            this.separator1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.separator1.DarkColor = System.Drawing.Color.DarkGray;
            this.separator1.Enabled = false;
            this.separator1.LeftSpacing = 0;
            this.separator1.LightColor = System.Drawing.Color.LightGray;
            this.separator1.Location = new System.Drawing.Point(0, 299);
            this.separator1.Name = "separator1";
            this.separator1.RightSpacing = 0;
            this.separator1.Size = new System.Drawing.Size(560, 1);
            this.separator1.SWidth = 560;
            this.separator1.TabIndex = 0;
            // 
            // SQLStep7PerformRestore
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.separator1);
            this.Controls.Add(this.startRestoreButton);
            this.Controls.Add(this.endRestoreButton);
            this.Description = "Click Start restore to begin restoring your databases";
            this.Heading = "Restore selected databases";
            this.HelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SQLStep7PerformRestore";
            this.Size = new System.Drawing.Size(560, 335);
            this.StepName = "Perform restore";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
		/// Starts the restore process.
		/// </summary>
		private void startRestore()
		{
			this.restored = true;					//we have restored, so if we get focus again it's easier to behave
            this.OnRequestButtonsDisable(WizardAction.Back);					//disable the back button on the wizard
			this.startRestoreButton.Visible = false;	//hide this button
			this.endRestoreButton.Visible = true;		//show the cancel button

            //Begin the activity
            this.serverSelectionContainer.Activities.Start();

            //Restore each pair
            foreach (SQLRestorePair p in this.serverSelectionContainer.SQLRestorePairs)
            {
                if (cancelled){
                    this.serverSelectionContainer.Cleanup();
                    break;
                }
                this.serverSelectionContainer.RestorePair(p);

                while (this.serverSelectionContainer.ActionInProgress)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(250);
                }
            }

            //End the activity
            this.serverSelectionContainer.Activities.End(this.serverSelectionContainer.OverallActivityStatus);

			this.endRestoreButton.Visible = false;	//hide the cancel button
			this.startRestoreButton.Enabled = false;	//disable the start restore button
			this.startRestoreButton.Visible = true;	//make sure this button now shows in the bottom right
            this.switchToNextIsAllowed = true;
            this.UpdateNextButton();
		}

        /// <summary>
        /// Event fired when our End Restore button is clicked.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Parameters</param>
        private void endRestoreButton_Click(object sender, EventArgs e)
		{
            this.endRestoreButton.Enabled = false; //Prevent the Cancel button from being clicked more than once
			this.cancelled = true;	//set the cancelled variable so the restore thread can take corresponding action
		}

        /// <summary>
        /// Event fired when our Start Restore button is clicked.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Parameters</param>
        private void startRestoreButton_Click(object sender, EventArgs e)
		{
			this.startRestore();	//call the start restore method
		}

        /// <summary>
        /// Updates the state of the next button based on the value of switchToNextIsAllowed
        /// </summary>
        private void UpdateNextButton()
        {
            if (switchToNextIsAllowed)
            {
                this.OnRequestButtonsEnable(WizardAction.Next);
            }
            else
            {
                this.OnRequestButtonsDisable(WizardAction.Next);
            }
        }

        private void OnWizardButtonChangingEnabledState(object sender, WizardButtonChangingEnabledStateEventArgs args)
        {
            if (args.Button == WizardAction.Next && !switchToNextIsAllowed && args.NewEnabledValue)
            {
                args.Cancel = true;
            }
        }
        #endregion
    }
}
