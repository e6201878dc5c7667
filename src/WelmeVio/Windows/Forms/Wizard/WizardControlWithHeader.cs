/*
 * Extends the base wizard with a white header strip above the steps. It shows an image, the
 * current step's heading and description, a "Step N of M" counter and a help icon. After every
 * base SetupControls call the header is refreshed from the base fields currentStep and
 * currentStepNumber, so it follows whichever step that call leaves current. The total is written
 * once, in the Load handler, from stepList.Count. Steps registered through AddStep can hide the
 * header by raising RequestNoHeader.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Helpers;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.Properties;


namespace WelmeVio.Windows.Forms.Wizard
{
    public class WizardControlWithHeader : WizardControl
    {
        private Panel headingPanel;
        private Separator separator;
        private Label descriptionLabel;
        private Label headingLabel;
        private PictureBox headingPictureBox;
        private Panel headingTextPanel;
        private FlowLayoutPanel stepNumberPanel;
        private Label stepNumberOutOfLabel;
        private Label stepNumberSlashLabel;
        private Label stepNumberCurrentLabel;
        private Label stepLabel;
        private Panel headerSpacerPanelLeft;
        private Separator separator2;
        private PictureBox helpPictureBox;

        #region Member properties

        private int stepNumberCurrent;
        /// <summary>
        /// Keeps the field and the label text in step; it is only written from
        /// SetupHeaderForCurrentStep.
        /// </summary>
        private int StepNumberCurrent
        {
            get { return stepNumberCurrent; }
            set
            {
                stepNumberCurrent = value;
                this.stepNumberCurrentLabel.Text = value.ToString();
            }
        }

        private int stepNumberOutOf;
        /// <summary>
        /// Set once, in the Load handler; later changes to stepList are not reflected.
        /// </summary>
        private int StepNumberOutOf
        {
            get { return stepNumberOutOf; }
            set
            {
                stepNumberOutOf = value;
                this.stepNumberOutOfLabel.Text = value.ToString();
            }
        }
        #endregion Member properties

        #region Public properties

        private bool headingVisible = true;
        [DefaultValue(true)]
        public bool HeaderVisible
        {
            get { return headingVisible; }
            set
            {
                headingVisible = value;
                this.headingPanel.Visible = value;
            }
        }

        /// <summary>
        /// Private, so only SetupHeaderForCurrentStep writes it; the text is stored only in the
        /// label.
        /// </summary>
        [DefaultValue("")]
        private string Heading
        {
            get { return headingLabel.Text; }
            set { headingLabel.Text = value; }
        }

        [DefaultValue("")]
        private string Description
        {
            get { return descriptionLabel.Text; }
            set { descriptionLabel.Text = value; }
        }

        /// <summary>
        /// Reports the picture box's Dock; assigned values are discarded, so the designer's Left
        /// stays.
        /// </summary>
        public DockStyle HeaderImageLocation
        {
            get { return headingPictureBox.Dock; }
            set { }
        }

        private bool descriptionVisible = true;
        [DefaultValue(true)]
        public bool DescriptionVisible
        {
            get { return descriptionVisible; }
            set
            {
                descriptionVisible = value;
                this.descriptionLabel.Visible = value;
            }
        }

        private bool helpInHeaderVisible = true;
        [DefaultValue(true)]
        public bool HelpInHeaderVisible
        {
            get { return helpInHeaderVisible; }
            set
            {
                helpInHeaderVisible = value;
                this.helpPictureBox.Visible = value;
            }
        }

        public int HeaderPanelHeight
        {
            get { return headingPanel.Height; }
            // Caps the height at 38, the designed height: 50 gives 38, and 20 is applied
            // unchanged.
            set { if (value > 38) { headingPanel.Height = 38; } else { headingPanel.Height = value; } }
        }

        [DefaultValue(false)]
        public bool StepNumberVisible
        {
            get { return stepNumberPanel.Visible; }
            // No backing field; this reads and writes the panel's own Visible flag.
            set { stepNumberPanel.Visible = value; }
        }

        public Image HeaderImage
        {
            get { return headingPictureBox.Image; }
            set 
            {
                if (value == null)
                {
                    // Null is replaced by a blank 16x16 bitmap, and the box width is left as it
                    // was.
                    headingPictureBox.Image = new System.Drawing.Bitmap(16, 16);
                }
                else
                {
                    // Width is set before the image, as image width plus 4: a 32-pixel image gives
                    // a 36-pixel box.
                    headingPictureBox.Width = value.Width + 4;
                    headingPictureBox.Image = value;
                }
            }
        }
        #endregion Public properties

        #region Base class overrides

        public override void AddStep(WizardStep step, int level)
        {
            // Subscribed on every call, so a step added twice has the handler attached twice.
            step.RequestNoHeader += new EventHandler(step_RequestNoHeader);

            base.AddStep(step, level);
        }

        private void step_RequestNoHeader(object sender, EventArgs e)
        {
            // The request lasts only until the next SetupHeaderForCurrentStep, which resets
            // HeaderVisible from the step. The description label sits inside the hidden panel, so
            // showing it only takes effect once the header returns.
            HeaderVisible = false;
            DescriptionVisible = true;
        }
        #endregion Base class overrides

        #region Member methods

        private void SetupHeaderForCurrentStep()
        {
            HeaderVisible = this.currentStep.HeaderVisible;
            // The base index is zero-based while the display is one-based: index 0 shows "1".
            StepNumberCurrent = currentStepNumber+1;
            
            Heading = currentStep.Heading;
            Description = currentStep.Description;
        }
        #endregion Member methods

        #region Virtual methods
        protected override void SetupControls(WizardAction action)
        {
            base.SetupControls(action);
            // Base first, so currentStep and currentStepNumber already describe the step being
            // shown when the header reads them.
            SetupHeaderForCurrentStep();
        }
        #endregion Virtual methods

        #region Constructor & Destructor

        public WizardControlWithHeader()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the labels it localizes exist.
            LocalizedSettings.LocalizeControl(this, typeof(WizardControlWithHeader));
        }


        #endregion Constructor & Destructor

        #region Windows Forms Designer Code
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
            this.headingPanel = new System.Windows.Forms.Panel();
            this.headingTextPanel = new System.Windows.Forms.Panel();
            this.headingLabel = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.stepNumberPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.stepNumberOutOfLabel = new System.Windows.Forms.Label();
            this.stepNumberSlashLabel = new System.Windows.Forms.Label();
            this.stepNumberCurrentLabel = new System.Windows.Forms.Label();
            this.stepLabel = new System.Windows.Forms.Label();
            this.headingPictureBox = new System.Windows.Forms.PictureBox();
            this.headerSpacerPanelLeft = new System.Windows.Forms.Panel();
            this.helpPictureBox = new System.Windows.Forms.PictureBox();
            this.separator = new WelmeVio.Windows.Forms.Components.Separator();
            this.separator2 = new WelmeVio.Windows.Forms.Components.Separator();
            this.headingPanel.SuspendLayout();
            this.headingTextPanel.SuspendLayout();
            this.stepNumberPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headingPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.helpPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // headingPanel
            // 
            this.headingPanel.BackColor = System.Drawing.Color.White;
            this.headingPanel.Controls.Add(this.headingTextPanel);
            this.headingPanel.Controls.Add(this.stepNumberPanel);
            this.headingPanel.Controls.Add(this.headingPictureBox);
            this.headingPanel.Controls.Add(this.headerSpacerPanelLeft);
            this.headingPanel.Controls.Add(this.helpPictureBox);
            this.headingPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headingPanel.Location = new System.Drawing.Point(210, 0);
            this.headingPanel.Name = "headingPanel";
            this.headingPanel.Size = new System.Drawing.Size(431, 38);
            this.headingPanel.TabIndex = 2;
            // 
            // headingTextPanel
            // 
            this.headingTextPanel.Controls.Add(this.headingLabel);
            this.headingTextPanel.Controls.Add(this.descriptionLabel);
            this.headingTextPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headingTextPanel.Location = new System.Drawing.Point(52, 0);
            this.headingTextPanel.Name = "headingTextPanel";
            this.headingTextPanel.Size = new System.Drawing.Size(230, 38);
            this.headingTextPanel.TabIndex = 4;
            // 
            // headingLabel
            // 
            this.headingLabel.AutoSize = true;
            this.headingLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headingLabel.Location = new System.Drawing.Point(4, 5);
            this.headingLabel.Name = "headingLabel";
            this.headingLabel.Size = new System.Drawing.Size(53, 13);
            this.headingLabel.TabIndex = 1;
            this.headingLabel.Text = "Heading";
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.descriptionLabel.Location = new System.Drawing.Point(18, 22);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(67, 13);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "- Description";
            // 
            // stepNumberPanel
            // 
            this.stepNumberPanel.AutoSize = true;
            this.stepNumberPanel.Controls.Add(this.stepNumberOutOfLabel);
            this.stepNumberPanel.Controls.Add(this.stepNumberSlashLabel);
            this.stepNumberPanel.Controls.Add(this.stepNumberCurrentLabel);
            this.stepNumberPanel.Controls.Add(this.stepLabel);
            this.stepNumberPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.stepNumberPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.stepNumberPanel.Location = new System.Drawing.Point(282, 0);
            this.stepNumberPanel.Name = "stepNumberPanel";
            this.stepNumberPanel.Size = new System.Drawing.Size(117, 38);
            this.stepNumberPanel.TabIndex = 5;
            this.stepNumberPanel.WrapContents = false;
            // 
            // stepNumberOutOfLabel
            // 
            this.stepNumberOutOfLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.stepNumberOutOfLabel.AutoSize = true;
            this.stepNumberOutOfLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stepNumberOutOfLabel.Location = new System.Drawing.Point(93, 0);
            this.stepNumberOutOfLabel.Name = "stepNumberOutOfLabel";
            this.stepNumberOutOfLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.stepNumberOutOfLabel.Size = new System.Drawing.Size(21, 17);
            this.stepNumberOutOfLabel.TabIndex = 2;
            this.stepNumberOutOfLabel.Text = "10";
            this.stepNumberOutOfLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // stepNumberSlashLabel
            // 
            this.stepNumberSlashLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.stepNumberSlashLabel.AutoSize = true;
            this.stepNumberSlashLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stepNumberSlashLabel.Location = new System.Drawing.Point(69, 0);
            this.stepNumberSlashLabel.Name = "stepNumberSlashLabel";
            this.stepNumberSlashLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.stepNumberSlashLabel.Size = new System.Drawing.Size(18, 17);
            this.stepNumberSlashLabel.TabIndex = 1;
            this.stepNumberSlashLabel.Text = "of";
            this.stepNumberSlashLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // stepNumberCurrentLabel
            // 
            this.stepNumberCurrentLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.stepNumberCurrentLabel.AutoSize = true;
            this.stepNumberCurrentLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stepNumberCurrentLabel.Location = new System.Drawing.Point(42, 0);
            this.stepNumberCurrentLabel.Name = "stepNumberCurrentLabel";
            this.stepNumberCurrentLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.stepNumberCurrentLabel.Size = new System.Drawing.Size(21, 17);
            this.stepNumberCurrentLabel.TabIndex = 0;
            this.stepNumberCurrentLabel.Text = "10";
            this.stepNumberCurrentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // stepLabel
            // 
            this.stepLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.stepLabel.AutoSize = true;
            this.stepLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stepLabel.Location = new System.Drawing.Point(3, 0);
            this.stepLabel.Name = "stepLabel";
            this.stepLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.stepLabel.Size = new System.Drawing.Size(33, 17);
            this.stepLabel.TabIndex = 3;
            this.stepLabel.Text = "Step";
            this.stepLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // headingPictureBox
            // 
            this.headingPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.headingPictureBox.Location = new System.Drawing.Point(12, 0);
            this.headingPictureBox.Name = "headingPictureBox";
            this.headingPictureBox.Size = new System.Drawing.Size(40, 38);
            this.headingPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.headingPictureBox.TabIndex = 0;
            this.headingPictureBox.TabStop = false;
            // 
            // headerSpacerPanelLeft
            // 
            this.headerSpacerPanelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.headerSpacerPanelLeft.Location = new System.Drawing.Point(0, 0);
            this.headerSpacerPanelLeft.Name = "headerSpacerPanelLeft";
            this.headerSpacerPanelLeft.Size = new System.Drawing.Size(12, 38);
            this.headerSpacerPanelLeft.TabIndex = 6;
            // 
            // helpPictureBox
            // 
            this.helpPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.helpPictureBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.helpPictureBox.Image = global::WelmeVio.Properties.Resources.help22;
            this.helpPictureBox.Location = new System.Drawing.Point(399, 0);
            this.helpPictureBox.Name = "helpPictureBox";
            this.helpPictureBox.Size = new System.Drawing.Size(32, 38);
            this.helpPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.helpPictureBox.TabIndex = 7;
            this.helpPictureBox.TabStop = false;
            this.helpPictureBox.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // separator
            // 
            this.separator.BackColor = System.Drawing.Color.Transparent;
            this.separator.DarkColor = System.Drawing.Color.DarkGray;
            this.separator.Dock = System.Windows.Forms.DockStyle.Top;
            this.separator.Enabled = false;
            this.separator.LeftSpacing = 0;
            this.separator.LightColor = System.Drawing.Color.LightGray;
            this.separator.Location = new System.Drawing.Point(210, 38);
            this.separator.MaximumSize = new System.Drawing.Size(0, 2);
            this.separator.MinimumSize = new System.Drawing.Size(0, 2);
            this.separator.Name = "separator";
            this.separator.RightSpacing = 0;
            this.separator.Size = new System.Drawing.Size(431, 2);
            this.separator.SWidth = 431;
            this.separator.TabIndex = 3;
            this.separator.TabStop = false;
            // 
            // separator2
            // 
            this.separator2.BackColor = System.Drawing.Color.Transparent;
            this.separator2.DarkColor = System.Drawing.Color.DarkGray;
            this.separator2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.separator2.Enabled = false;
            this.separator2.LeftSpacing = 0;
            this.separator2.LightColor = System.Drawing.Color.LightGray;
            this.separator2.Location = new System.Drawing.Point(0, 38);
            this.separator2.MaximumSize = new System.Drawing.Size(0, 2);
            this.separator2.MinimumSize = new System.Drawing.Size(0, 2);
            this.separator2.Name = "separator2";
            this.separator2.RightSpacing = 0;
            this.separator2.Size = new System.Drawing.Size(497, 2);
            this.separator2.SWidth = 497;
            this.separator2.TabIndex = 7;
            // 
            // WizardControlWithHeader
            // 
            this.Controls.Add(this.separator);
            this.Controls.Add(this.headingPanel);
            this.Name = "WizardControlWithHeader";
            this.Size = new System.Drawing.Size(641, 368);
            this.Load += new System.EventHandler(this.WizardControlWithHeader_Load);
            this.Controls.SetChildIndex(this.headingPanel, 0);
            this.Controls.SetChildIndex(this.separator, 0);
            this.headingPanel.ResumeLayout(false);
            this.headingPanel.PerformLayout();
            this.headingTextPanel.ResumeLayout(false);
            this.headingTextPanel.PerformLayout();
            this.stepNumberPanel.ResumeLayout(false);
            this.stepNumberPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headingPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.helpPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private void WizardControlWithHeader_Load(object sender, EventArgs e)
        {
            // Guards against Load running before the base has a step list.
            if (this.stepList != null)
            {
                this.StepNumberOutOf = stepList.Count;
            }
        }
        #endregion Windows Forms Designer Code

        /// <summary>
        /// Default texts for the designer labels, each tagged with the control and property it
        /// targets.
        /// </summary>
        [TargetedLocalizedSetting("headingLabel", "Text")]
        protected static string lsHeadingLabelText = "Heading";
        [TargetedLocalizedSetting("descriptionLabel", "Text")]
        protected static string lsDescriptionLabelText = "- Description";
        [TargetedLocalizedSetting("stepLabel", "Text")]
        protected static string lsStepLabelText = "Step";
        [TargetedLocalizedSetting("stepNumberSlashLabel", "Text")]
        protected static string lsStepNumberSlashLabelText = "of";

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Uses the current step's HelpLink, which is an empty string unless the step sets one.
            HelpFile.DisplayTopic(currentStep.HelpLink);
        }

    }
}
