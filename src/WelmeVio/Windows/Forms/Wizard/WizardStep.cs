/*
 * Base class for a single wizard page. It holds the data a hosting wizard reads (name, heading,
 * description, help link, header visibility and the skip flag), plus virtual hooks for navigation
 * that by default allow the move or do nothing. A step talks back to its host only through events:
 * label refresh, enabling or disabling buttons by WizardAction, and hiding the header. Each event
 * is raised by a protected On method that does nothing when there are no subscribers.
 * EnableButtonsEventArgs carries the action list for both button events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard.Helpers;
using WelmeVio.Globalization;


namespace WelmeVio.Windows.Forms.Wizard
{
    public class WizardStep : UserControl
    {
        /// <summary>
        /// Backing store for the default SkipOver; a subclass overriding the property need not use
        /// it.
        /// </summary>
        bool skipOver = false;

        /// <summary>
        /// Title panel hidden in InitializeComponent; it is protected so subclasses can show it and
        /// set lblStepTitle.
        /// </summary>
        protected Panel pnlStepTitle;
        protected Separator sepStepTitle;
        protected Label lblStepTitle;
        private System.ComponentModel.Container components;

        #region Public properties

        private string stepName = "Default name";
        [DefaultValue("Default name")]
        public string StepName
        {
            get { return stepName; }
            set { stepName = value; }
        }


        private string heading = "Heading";
        [DefaultValue("Heading")]
        public string Heading
        {
            get { return heading; }
            set { heading = value; }
        }

        private string description = "Description";
        [DefaultValue("Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }


        [DefaultValue(false)]
        public virtual bool SkipOver
        {
            get { return skipOver; }
            set { skipOver = value; }
        }

        private string helpLink = "";
        [DefaultValue("")]
        public string HelpLink
        {
            get { return helpLink; }
            set { helpLink = value; }
        }

        private bool headerVisible = true;
        [DefaultValue(true)]
        public bool HeaderVisible
        {
            get { return headerVisible; }
            set { headerVisible = value; }
        }
        #endregion Public properties

        #region Events

        /// <summary>
        /// The wizard this step is shown in; null until it is added to one.
        /// </summary>
        protected WizardControl WizardControl
        {
            get
            {
                Control control = Parent;
                // Climbs through any intermediate containers until it finds a WizardControl; if
                // none is found, the loop ends on null and the cast returns null.
                while (control != null && !(control is WizardControl))
                {
                    control = control.Parent;
                }
                return (WizardControl)control;
            }
        }

        public event EventHandler RequestLabelRefresh;
        /// <summary>
        /// The sender is this step; nothing is raised without subscribers.
        /// </summary>
        protected void OnRequestLabelRefresh()
        {
            if (RequestLabelRefresh != null)
            {
                RequestLabelRefresh(this, new EventArgs());
            }
        }


        public event EventHandler<EnableButtonsEventArgs> RequestButtonsEnable;
        /// <summary>
        /// The params form packs the listed actions into the array; a call with no actions passes
        /// an empty array.
        /// </summary>
        protected void OnRequestButtonsEnable(params WizardAction[] actions)
        {
            if (RequestButtonsEnable != null)
            {
                RequestButtonsEnable(this, new EnableButtonsEventArgs(actions));
            }
        }

        public event EventHandler<EnableButtonsEventArgs> RequestButtonsDisable;
        protected void OnRequestButtonsDisable(params WizardAction[] actions)
        {
            if (RequestButtonsDisable != null)
            {
                RequestButtonsDisable(this, new EnableButtonsEventArgs(actions));
            }
        }

        /// <summary>
        /// WizardControlWithHeader answers this by hiding its header until it next sets up a step.
        /// </summary>
        public event EventHandler RequestNoHeader;
        protected void OnRequestNoHeader()
        {
            if (RequestNoHeader != null)
            {
                RequestNoHeader(this, new EventArgs());
            }
        }


        #endregion Events

        #region Constructor & Destructor

        public WizardStep()
        {
            InitializeComponent();
            // Localization runs after InitializeComponent so the title label exists.
            LocalizedSettings.LocalizeControl(this, typeof(WizardStep));
        }

        private void InitializeComponent()
        {
            this.pnlStepTitle = new System.Windows.Forms.Panel();
            this.sepStepTitle = new WelmeVio.Windows.Forms.Components.Separator();
            this.lblStepTitle = new System.Windows.Forms.Label();
            this.pnlStepTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlStepTitle
            // 
            this.pnlStepTitle.Controls.Add(this.sepStepTitle);
            this.pnlStepTitle.Controls.Add(this.lblStepTitle);
            this.pnlStepTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlStepTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlStepTitle.Name = "pnlStepTitle";
            this.pnlStepTitle.Size = new System.Drawing.Size(560, 37);
            this.pnlStepTitle.TabIndex = 1;
            this.pnlStepTitle.Visible = false;
            // 
            // sepStepTitle
            // 
            this.sepStepTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sepStepTitle.DarkColor = System.Drawing.Color.DarkGray;
            this.sepStepTitle.Enabled = false;
            this.sepStepTitle.LeftSpacing = 0;
            this.sepStepTitle.LightColor = System.Drawing.Color.LightGray;
            this.sepStepTitle.Location = new System.Drawing.Point(0, 27);
            this.sepStepTitle.Name = "sepStepTitle";
            this.sepStepTitle.RightSpacing = 0;
            this.sepStepTitle.Size = new System.Drawing.Size(560, 1);
            this.sepStepTitle.SWidth = 560;
            this.sepStepTitle.TabIndex = 1;
            // 
            // lblStepTitle
            // 
            this.lblStepTitle.AutoSize = true;
            this.lblStepTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStepTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(101)))), ((int)(((byte)(172)))));
            this.lblStepTitle.Location = new System.Drawing.Point(0, 6);
            this.lblStepTitle.Name = "lblStepTitle";
            this.lblStepTitle.Size = new System.Drawing.Size(76, 19);
            this.lblStepTitle.TabIndex = 0;
            this.lblStepTitle.Text = "<TITLE>";
            // 
            // WizardStep
            // 
            this.Controls.Add(this.pnlStepTitle);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WizardStep";
            this.Size = new System.Drawing.Size(560, 328);
            this.pnlStepTitle.ResumeLayout(false);
            this.pnlStepTitle.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Constructor & Destructor

        #region Virtual Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// By default, changing this step never forces the following steps to be reset.
        /// </summary>
        public virtual bool IsResetOfTheFollowingStepsRequired()
        {
            return false;
        }

        public virtual void ResetContent()
        {
        }

        /// <summary>
        /// Returning true lets the move go ahead; overrides can return false to veto it.
        /// </summary>
        public virtual bool QueryMoveNext()
        {
            return true;
        }

        public virtual bool QueryMoveBack()
        {
            return true;
        }

        public virtual void WizardLostFocus(WizardAction action)
        {
        }

        public virtual void WizardGotFocus(WizardAction action)
        {
            // By default, the step takes focus whenever the wizard reports it gained focus.
            Focus();
        }

        public virtual void WizardInitialize()
        {
        }

        public virtual void WizardFinalize(WizardAction action)
        {
        }
        #endregion Virtual Methods

        /// <summary>
        /// Placeholder title text, marked to be skipped for lblStepTitle.Text.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("lblStepTitle", "Text")]
        private static string lsLblStepTitleText = "<TITLE>";

    }


    #region Helper Classes

    /// <summary>
    /// Carries the WizardAction list for both the enable and the disable request.
    /// </summary>
    public class EnableButtonsEventArgs : EventArgs
    {
        private WizardAction[] actions;

        public EnableButtonsEventArgs(params WizardAction[] actions)
        {
            // Keeps the caller's array itself, so later changes to that array show through
            // Actions.
            this.actions = actions;
        }

        public WizardAction[] Actions
        {
            get { return this.actions; }
            set { this.actions = value; }
        }
    }
    #endregion Helper Classes
}
