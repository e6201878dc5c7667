/*
 * A single legend row: a 20x20 bordered panel holding an 18x18 picture box, followed by a text
 * label. The swatch colour is stored as the panel's BackColor. Image and Description pass straight
 * through to the picture box and the label, so the item holds no state of its own.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
	/// <summary>
	/// Summary description for PoolColorLegendItem.
	/// </summary>
	public class PoolColorLegendItem : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Label label;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel imageBorderPanel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// The label text here is the designer placeholder; real text comes from owners through
        /// Description.
        /// </summary>
        [WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("label","Text")]
        protected static string lsLabelText = "label1";

		public PoolColorLegendItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(PoolColorLegendItem));

		}

        #region properties
        /// <summary>
        /// The getter returns the panel's BackColor, so it reads back whatever the last set stored,
        /// including Transparent.
        /// </summary>
        public Color ImageColor
        {
            get
            {
                return this.imageBorderPanel.BackColor;
            }
            set
            {

                // A transparent colour means no swatch: the border width is set to 0 and the
                // automatic border colour is turned off. RectangleEdges is not reset, so edges
                // chosen by an earlier coloured set remain but with width 0.
                if(value == Color.Transparent)
                {
                    this.SuspendLayout();
                    this.imageBorderPanel.BorderWidth= 0;
                    this.imageBorderPanel.AutoBorderColor= false;
                    this.imageBorderPanel.BackColor = value;
                    this.ResumeLayout();

                }
                else
                {
                    // A real colour gets a 1-pixel border on all four sides, and its colour is
                    // worked out automatically from the fill.
                    this.SuspendLayout();
                    this.imageBorderPanel.RectangleEdges= WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.AllFourSidesInUIFlatStyle;
                    this.imageBorderPanel.BackColor = value;
                    this.imageBorderPanel.BorderWidth= 1;
                    this.imageBorderPanel.AutoBorderColor= true;
                    this.ResumeLayout();
                }


            }
        }
        /// <summary>
        /// The image is centred in the 18x18 box because the designer sets SizeMode to CenterImage.
        /// </summary>
        public Image Image
        {
            get
            {
                return this.pictureBox.Image;
            }
            set
            {
                this.pictureBox.Image = value;
            }
        }

        /// <summary>
        /// The label has AutoSize on, so longer text widens the label rather than being clipped.
        /// </summary>
        public string Description
        {
            get
            {
                return this.label.Text;
            }
            set
            {
                this.label.Text = value;
            }
        }

        #endregion

		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.label = new System.Windows.Forms.Label();
            this.imageBorderPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.imageBorderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(1, 1);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(18, 18);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(35, 5);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(35, 13);
            this.label.TabIndex = 1;
            this.label.Text = "label1";
            // 
            // imageBorderPanel
            // 
            this.imageBorderPanel.BorderColor = System.Drawing.Color.Empty;
            this.imageBorderPanel.Controls.Add(this.pictureBox);
            this.imageBorderPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.NoReduction;
            this.imageBorderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imageBorderPanel.Location = new System.Drawing.Point(5, 1);
            this.imageBorderPanel.Name = "imageBorderPanel";
            this.imageBorderPanel.Size = new System.Drawing.Size(20, 20);
            this.imageBorderPanel.TabIndex = 2;
            // 
            // PoolColorLegendItem
            // 
            this.Controls.Add(this.imageBorderPanel);
            this.Controls.Add(this.label);
            this.Name = "PoolColorLegendItem";
            this.Size = new System.Drawing.Size(150, 22);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.imageBorderPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
