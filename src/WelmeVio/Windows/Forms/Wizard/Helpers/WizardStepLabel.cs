/*
 * Draws one entry in a wizard's step list: a UserControl around a single Label whose font, colour,
 * cursor, background image and tab stop are restyled every time Status is assigned. A click on the
 * inner label, and Return or Space pressed on the control, are both passed on as this control's
 * own Click event, so a host only needs to subscribe to Click. Focus is steered in two places.
 * Hovering a Complete step focuses it when mouse-back is allowed, and entering a step that is
 * neither Complete nor InProgress hands focus straight to another control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Properties;
using WelmeVio.Windows.Forms.Helpers;


namespace WelmeVio.Windows.Forms.Wizard.Helpers
{
    public class WizardStepLabel : UserControl
    {
        /// <summary>
        /// The only child control, created in InitializeComponent; the Text property and every
        /// Status branch write through to it.
        /// </summary>
        private Label lblText;

        private int stepNumber;
        /// <summary>
        /// Backing field for Status, also read directly by the hover and Enter handlers.
        /// </summary>
        private StepStatus myStatus;
        /// <summary>
        /// Only affects two things: whether an InProgress step becomes a tab stop, and whether
        /// hovering a Complete step takes focus.
        /// </summary>
        private bool allowMouseBack;

        public WizardStepLabel()
        {
            // Must run before Status is assigned, because the Status setter dereferences lblText.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(WizardStepLabel));
            
            // Pending status by default
            this.Status = StepStatus.Pending;
            // -1 marks a label built without a step number; the two-argument constructor
            // overwrites it.
            this.stepNumber = -1;
            this.allowMouseBack = false;
        }


        /// <summary>
        /// Chains to the parameterless constructor first, so the label starts as Pending before
        /// allowMouseBack is stored; the flag only matters on later Status changes.
        /// </summary>
        public WizardStepLabel(int stepNumber, bool allowMouseBack) : this()
        {
            this.stepNumber = stepNumber;
            this.allowMouseBack = allowMouseBack;

        }
        
        
        public StepStatus Status
        {
            get { return myStatus; }
            set
            {
                myStatus = value;
                // Reset on every assignment, so only an InProgress step with allowMouseBack ends
                // up reachable by Tab.
                this.TabStop = false;
                switch (value)
                {
                    case StepStatus.Pending:
                        this.BackgroundImage = null;
                        this.Cursor = Cursors.Default;
                        // Every branch sets background, cursor, a new font and a colour, so no
                        // styling is carried over from the previous state, except
                        // UseCompatibleTextRendering, which only the two skipped states change.
                        this.lblText.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        this.lblText.ForeColor = SystemColors.ScrollBar;
                        this.Enabled = true;
                        break;
                    case StepStatus.InProgress:
                        // InProgress is the only state with a background image and a bold font.
                        this.BackgroundImage = Resources.WizardStep_CurrentBkg;
                        this.Cursor = Cursors.Default;
                        this.lblText.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
                        this.lblText.ForeColor = Color.FromArgb(36, 108, 185);
                        if (allowMouseBack)
                            this.TabStop = true;
                        this.Enabled = true;
                        break;
                    case StepStatus.Complete:
                        this.BackgroundImage = null;
                        // The hand cursor is shown only for Complete steps.
                        this.Cursor = Cursors.Hand;
                        this.lblText.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        this.lblText.ForeColor = Color.FromKnownColor(KnownColor.Black);
                        this.Enabled = true;
                        break;
                    // SkippedBefore and SkippedAfter are styled identically.
                    case StepStatus.SkippedBefore:
                        this.BackgroundImage = null;
                        this.Cursor = Cursors.Default;
                        this.lblText.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        this.lblText.ForeColor = SystemColors.ControlLight;
                        this.Enabled = true;
                        this.lblText.UseCompatibleTextRendering = false;
                        break;
                    case StepStatus.SkippedAfter:
                        this.BackgroundImage = null;
                        this.Cursor = Cursors.Default;
                        this.lblText.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        this.lblText.ForeColor = SystemColors.ControlLight;
                        this.Enabled = true;
                        this.lblText.UseCompatibleTextRendering = false;
                        break;
                }
            }
        }


        public int StepNumber
        {
            get { return this.stepNumber; }
            set { this.stepNumber = value; }
        }



        /// <summary>
        /// Redirected to the inner label so that setting the control's Text changes what is
        /// displayed.
        /// </summary>
        public override string Text
        {
            get { return this.lblText.Text; }
            set { this.lblText.Text = value; }
        }




        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.BackColor = System.Drawing.Color.Transparent;
            this.lblText.Font = new System.Drawing.Font("Arial", 9F);
            this.lblText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblText.Location = new System.Drawing.Point(13, 9);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(200, 16);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "<Step label> ";
            this.lblText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblText.Click += new System.EventHandler(this.lblText_Click);
            this.lblText.MouseEnter += new System.EventHandler(this.lblText_MouseEnter);
            this.lblText.MouseLeave += new System.EventHandler(this.lblText_MouseLeave);
            // 
            // WizardStepLabel
            // 
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.lblText);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(0, 35);
            this.Name = "WizardStepLabel";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.Size = new System.Drawing.Size(205, 35);
            this.Enter += new System.EventHandler(this.WizardStepLabel_Enter);
            this.Leave += new System.EventHandler(this.WizardStepLabel_Leave);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.WizardStepLabel_PreviewKeyDown);
            this.ResumeLayout(false);

        }
        #endregion Component Designer generated code

        [IgnoreTargetedLocalizedSetting("lblText", "Text")]
        protected static string lsLblTextText = "<Step label> ";

        #region Event handlers

        #region Mouse Enter, Leave
        /// <summary>
        /// Hovering only takes focus for a Complete step when mouse-back is allowed; the Enter
        /// handler then accepts the focus because Complete is one of the two states it lets
        /// through.
        /// </summary>
        private void lblText_MouseEnter(object sender, EventArgs e)
        {
            // Give focus to the control if the step is complete (i.e. focussable)
            if (this.allowMouseBack && this.myStatus == StepStatus.Complete)
            {
                this.Focus();
            }
        }

        private void lblText_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion Mouse Enter, Leave

        #region GotFocus, LostFocus
        private void WizardStepLabel_Enter(object sender, EventArgs e)
        {
            if ((this.myStatus != StepStatus.Complete) && (this.myStatus != StepStatus.InProgress))
            {
                // Arguments are forward false, tabStopOnly false, nested true, wrap false: the
                // parent selects the control before the tabbing container's active control,
                // without wrapping.
                this.Parent.SelectNextControl(TabHelper.GetParentControlForTabbingFromControl(this).ActiveControl, false, false, true, false);
            }
        }

        private void WizardStepLabel_Leave(object sender, EventArgs e)
        {
        }
        #endregion GotFocus, LostFocus

        #region Click
        private void lblText_Click(object sender, EventArgs e)
        {
            // Relays a click on the inner label as a click on this control, so subscribers to
            // Click see both.
            OnClick(new EventArgs());
        }
        #endregion Click

        #region Keyboard press
        private void WizardStepLabel_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            Keys vKey = e.KeyCode;

            switch (vKey)
            {
                // Marking the key as input keeps WinForms from handling it as a dialog key. Click
                // is raised whatever the current Status is.
                case Keys.Return:
                case Keys.Space:
                    // Trigger a step change
                    e.IsInputKey = true;
                    OnClick(new EventArgs());
                    break;
            }
        }
        #endregion Keyboard press

        #endregion Event handlers
    }
}
