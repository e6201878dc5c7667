/*
 * A wizard step shown as a white panel with a bold heading, a main text, a footer text and an
 * optional picture in the upper right, laid out again whenever the step is resized. The
 * constructor builds the controls, applies localized text and then turns off the inherited header.
 * The line-array properties join and split label text on '\n', while the font and heading
 * properties pass straight through to the labels. Setting GraphicImage sizes the picture box to
 * the image and reruns the resize layout at once, so the main text narrows to leave room for the
 * graphic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.Windows.Forms.Wizard
{
    /// <summary>
    /// A wizard step that displays a heading, a main text, a footer text
    /// and an optional graphic.
    /// </summary>
    public class WizardMessageStep : WizardStep
    {
        /// <summary>
        /// Default texts for the three labels, the same strings the designer code assigns; each
        /// attribute names a control and its Text property.
        /// </summary>
        [IgnoreTargetedLocalizedSetting(new string[] { "lblHeading", "Text" })]
        protected static string lsLblHeadingText = "Welcome to the Cortex I.T. Wizard";
        [IgnoreTargetedLocalizedSetting(new string[] { "lblFooterText", "Text" })]
        protected static string lsLblFooterTextText = "The footer text allows you to display further information to the user.";
        [IgnoreTargetedLocalizedSetting(new string[] { "lblMainText", "Text" })]
        protected static string lsLblMainTextText = "The Cortex I.T. Wizard Infrastructure enables you to rapidly build wizards.";

        private Label lblHeading;

        private PictureBox picGraphic;
        private Label lblFooterText;
        private Label lblMainText;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public WizardMessageStep()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Runs after InitializeComponent so that the labels it may set already exist.
            LocalizedSettings.LocalizeControl(this, typeof(WizardMessageStep));

            // The main text takes the step's background, white from the designer code, with black
            // text on top.
            lblMainText.BackColor = this.BackColor;
            lblMainText.ForeColor = Color.Black;
            // Turns off the inherited header, so the heading label is the only title shown.
            this.HeaderVisible = false;
        }

        /// <summary>
        /// Determines the font of the heading
        /// </summary>
        public System.Drawing.Font HeadingFont
        {
            get
            {
                return lblHeading.Font;
            }
            set
            {
                lblHeading.Font = value;
            }
        }

        /// <summary>
        /// Determines the font used in the footing
        /// </summary>
        public System.Drawing.Font FootingFont
        {
            get
            {
                return lblFooterText.Font;
            }
            set
            {
                lblFooterText.Font = value;
            }
        }

        /// <summary>
        /// Determines the font of the main text
        /// </summary>
        public System.Drawing.Font MainFont
        {
            get
            {
                return lblMainText.Font;
            }
            set
            {
                lblMainText.Font = value;
            }
        }

        /// <summary>
        /// Determines the heading
        /// </summary>
        public string Heading
        {
            get
            {
                return lblHeading.Text;
            }
            set
            {
                lblHeading.Text = value;
            }
        }

        /// <summary>
        /// Starts true, yet the designer code never sets the heading's Anchor, so the label keeps
        /// its default anchoring until this setter is first called.
        /// </summary>
        private bool headingIsAnchored = true;
        /// <summary>
        /// Determines whether the heading spans
        /// the width of the step.
        /// </summary>
        public bool HeadingIsAnchored
        {
            get
            {
                return headingIsAnchored;
            }
            set
            {
                headingIsAnchored = value;
                // All four anchors stretch the label with the step; with only Left and Right it
                // keeps its height and moves vertically as the step resizes.
                if(value)
                    lblHeading.Anchor 
                        = AnchorStyles.Top 
                        | AnchorStyles.Bottom 
                        | AnchorStyles.Left 
                        | AnchorStyles.Right;
                else
                    lblHeading.Anchor
                        = AnchorStyles.Left
                        | AnchorStyles.Right;
            }
        }

        /// <summary>
        /// Determines the texts that are displayed in the
        /// main area of the wizard step
        /// </summary>
        public string[] MainTextLines
        {
            get
            {
                // Text "A\nB" gives ["A", "B"]; empty text still gives one empty element, and
                // lines ending in "\r\n" keep their '\r'.
                return lblMainText.Text.Split('\n');
            }
            set
            {
                // Joining with '\n' means the getter returns the same lines as long as no element
                // itself holds a '\n'.
                lblMainText.Text = string.Join("\n", value);
            }
        }
        
        /// <summary>
        /// Determines the texts that are displayed in the
        /// footer of the wizard step
        /// </summary>
        public string[] FooterTextLines
        {
            get
            {
                return lblFooterText.Text.Split('\n');
            }
            set
            {
                lblFooterText.Text = string.Join("\n", value);
            }
        }

        /// <summary>
        /// Determines the image that is displayed in the
        /// right corner just above or inline with 
        /// the main area of the wizard step
        /// </summary>
        public Image GraphicImage
        {
            get
            {
                return picGraphic.Image;
            }
            set
            {
                picGraphic.Image = value;
                // The box takes the image's exact pixel size, and a null image collapses it to 0
                // by 0.
                if(value != null)
                {
                    picGraphic.Width = value.Width;
                    picGraphic.Height = value.Height;
                }
                else
                {
                    picGraphic.Width = picGraphic.Height = 0;
                }
                // The handler ignores its arguments, so passing nulls recomputes the layout now
                // instead of waiting for a Resize event.
                WizardMessageStep_Resize(null, null);
            }
        }
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on an explicit Dispose, not from a
            // finalizer.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHeading = new System.Windows.Forms.Label();
            this.picGraphic = new System.Windows.Forms.PictureBox();
            this.lblFooterText = new System.Windows.Forms.Label();
            this.lblMainText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picGraphic)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.lblHeading.Location = new System.Drawing.Point(15, 8);
            this.lblHeading.Name = "lblHeading";
            this.lblHeading.Size = new System.Drawing.Size(440, 32);
            this.lblHeading.TabIndex = 0;
            this.lblHeading.Text = "Welcome to the Cortex I.T. Wizard";
            this.lblHeading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picGraphic
            // 
            this.picGraphic.Location = new System.Drawing.Point(455, 8);
            this.picGraphic.Name = "picGraphic";
            this.picGraphic.Size = new System.Drawing.Size(41, 32);
            this.picGraphic.TabIndex = 0;
            this.picGraphic.TabStop = false;
            // 
            // lblFooterText
            // 
            this.lblFooterText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFooterText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.lblFooterText.Location = new System.Drawing.Point(15, 184);
            this.lblFooterText.Name = "lblFooterText";
            this.lblFooterText.Size = new System.Drawing.Size(439, 40);
            this.lblFooterText.TabIndex = 2;
            this.lblFooterText.Text = "The footer text allows you to display further information to the user.";
            // 
            // lblMainText
            // 
            this.lblMainText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMainText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.lblMainText.Location = new System.Drawing.Point(15, 64);
            this.lblMainText.Name = "lblMainText";
            this.lblMainText.Size = new System.Drawing.Size(439, 120);
            this.lblMainText.TabIndex = 3;
            this.lblMainText.Text = "The Cortex I.T. Wizard Infrastructure enables you to rapidly build wizards.";
            // 
            // WizardMessageStep
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblMainText);
            this.Controls.Add(this.lblFooterText);
            this.Controls.Add(this.picGraphic);
            this.Controls.Add(this.lblHeading);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.Name = "WizardMessageStep";
            this.Size = new System.Drawing.Size(500, 256);
            this.Resize += new System.EventHandler(this.WizardMessageStep_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.picGraphic)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

  
        #region Event Handlers

        /// <summary>
        /// At the designer size of 500 by 256 with no image, the main and footer texts are 500 -
        /// 2*15 = 470 wide, the footer top is 256 - 50 = 206, and the main height is 206 - 64 - 8 =
        /// 134.
        /// </summary>
        private void WizardMessageStep_Resize(object sender, System.EventArgs e)
        {     
            lblHeading.Width = this.Width;

            // Position the graphic
            if(picGraphic.Image == null)
            {
                picGraphic.Visible = false;
                lblMainText.Width = this.Width - 2 * lblMainText.Left;
            }
            else
            {
                picGraphic.Visible = true;
                // The graphic keeps an 8 pixel right margin; a 41 pixel wide image on a 500 wide
                // step sits at 451, leaving the main text 451 - 30 = 421 wide.
                picGraphic.Left = this.Width - picGraphic.Width - 8;
                lblMainText.Width = picGraphic.Left - 2 * lblMainText.Left;
            }

            
            lblFooterText.Width = this.Width - 2 * lblFooterText.Left;
            // The footer is placed before the main height is computed, because that height ends 8
            // pixels above the new footer top.
            lblFooterText.Top = this.Height - 50;
            lblMainText.Height = lblFooterText.Top - lblMainText.Top - 8;

        }

        #endregion
    }
}
