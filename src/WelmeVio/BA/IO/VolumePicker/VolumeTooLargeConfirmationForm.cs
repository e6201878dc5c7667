/*
 * Defines an OK/Cancel banner dialog warning that the chosen volume may hold more data than a
 * single-volume image backup handles. 'Select volume' keeps the choice and Cancel drops it.
 * InitializeComponent sets the label and dialog texts, then the constructor passes this type to
 * LocalizeControl so the localized strings declared at the top are applied over those defaults. A
 * VerticalAutoResizeProvider manages the label's height and the form is AutoSize, so longer
 * localized text enlarges the dialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// The confirmation screen displayed when a user can possibly over-select when using writer metadata.
    /// </summary>
    public class VolumeTooLargeConfirmationForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
    {
        /// <summary>
        /// Each attribute names the form property, or the control and property, that its default
        /// string targets. These defaults match the values assigned in InitializeComponent and
        /// should be kept in step with them.
        /// </summary>
        [TargetedLocalizedSetting("Title")]
        private static string lsTitle = "Volume selection is possibly too large";

        [TargetedLocalizedSetting("Text")]
        private static string lsText = " PrineRex - Volume selection";

        [TargetedLocalizedSetting("OKButtonText")]
        private static string lsOKButtonText = "Select volume";

        [TargetedLocalizedSetting("label1", "Text")]
        private static string lsLabel1Text = "The volume you have selected contains more than 1996GB of data.\nWindows Imaging Backup will normally fail to back up single volumes containing more than 1996GB of data.\nYou may need to partition to the drive.\n\nClick 'Select volume' to select the volume anyway or click 'Cancel' to cancel the selection.";

        private Label label1;
        private VerticalAutoResizeProvider verticalAutoResizeProvider1;

        public VolumeTooLargeConfirmationForm()
        {
            // Must run before LocalizeControl, since label1 has to exist and the localized texts
            // must override the designer's.
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(VolumeTooLargeConfirmationForm));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VolumeTooLargeConfirmationForm));
            this.label1 = new System.Windows.Forms.Label();
            this.verticalAutoResizeProvider1 = new WelmeVio.Windows.Forms.Components.VerticalAutoResizeProvider();
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(15, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(380, 110);
            this.label1.TabIndex = 2007;
            this.label1.Text = "The volume you have selected contains more than 1996GB of data.\nWindows Imaging " +
    "Backup will normally fail to back up single volumes containing more than 1996GB" +
    " of data.\nYou may need to partition to the drive.\n\nClick \'Select volume\' to sele" +
    "ct the volume anyway or click \'Cancel\' to cancel the selection.";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.label1, true);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.label1, 15);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.label1, 0);
            // 
            // VolumeTooLargeConfirmationForm
            // 
            this.AutoSize = true;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancel;
            this.ClientSize = new System.Drawing.Size(410, 191);
            this.Controls.Add(this.label1);
            this.Name = "VolumeTooLargeConfirmationForm";
            this.OKButtonText = "Select volume";
            this.ShowSmallTitlePanel = true;
            this.Text = " PrineRex - Volume selection";
            this.Title = "Volume selection is possibly too large";
            this.Controls.SetChildIndex(this.label1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
