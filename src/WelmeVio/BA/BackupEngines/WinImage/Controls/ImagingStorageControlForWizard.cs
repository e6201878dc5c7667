/*
 * Shows an ImagingHistoryControl beneath a dark-blue heading label, without the title bar or help
 * link of the stand-alone section. As there, the designer leaves the inner control's Engine and
 * Destination null, and the two-argument constructor supplies them before any load or save.
 */
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.WinImage.Controls
{
    /// <summary>
    /// A stand-alone control for Imaging History storage settings for use in the New Backup Set Wizard.
    /// </summary>
    public class ImagingStorageControlForWizard : SettingContainer
    {
        private Label lblExplanation;

        /// <summary>
        /// Default heading text; LocalizeControl in the constructor applies it to
        /// lblExplanation.Text.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "lblExplanation", "Text" })]
        protected static string lsLblExplanationText = "Backup history storage";

        #region Designer code

        /// <summary>
        /// Auto-resizing is left on for this inner control, and this container auto-sizes with
        /// grow-and-shrink, so the page follows the inner control's size as sections are shown or
        /// hidden.
        /// </summary>
        private ImagingHistoryControl imagingHistoryControl1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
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
            this.lblExplanation = new System.Windows.Forms.Label();
            this.imagingHistoryControl1 = new WelmeVio.BA.BackupEngines.WinImage.Controls.ImagingHistoryControl();
            this.SuspendLayout();
            // 
            // lblExplanation
            // 
            this.lblExplanation.AutoSize = true;
            this.lblExplanation.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblExplanation.Location = new System.Drawing.Point(0, 0);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Size = new System.Drawing.Size(117, 13);
            this.lblExplanation.TabIndex = 3;
            this.lblExplanation.Text = "Backup history storage";
            // 
            // imagingHistoryControl1
            // 
            this.imagingHistoryControl1.AllowAutoResize = true;
            this.imagingHistoryControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imagingHistoryControl1.AutoSize = true;
            this.imagingHistoryControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.imagingHistoryControl1.Destination = null;
            this.imagingHistoryControl1.Engine = null;
            this.imagingHistoryControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imagingHistoryControl1.Location = new System.Drawing.Point(16, 16);
            this.imagingHistoryControl1.MinSize = 31;
            this.imagingHistoryControl1.Name = "imagingHistoryControl1";
            this.imagingHistoryControl1.ResizeMargin = 0;
            this.imagingHistoryControl1.ScrollLocked = false;
            this.imagingHistoryControl1.Size = new System.Drawing.Size(235, 43);
            this.imagingHistoryControl1.TabIndex = 4;
            // 
            // ImagingStorageControlForWizard
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.imagingHistoryControl1);
            this.Controls.Add(this.lblExplanation);
            this.Name = "ImagingStorageControlForWizard";
            this.Size = new System.Drawing.Size(612, 62);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Designer code

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingStorageControlForWizard"/> class.
        /// </summary>
        public ImagingStorageControlForWizard()
        {
            this.InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(ImagingStorageControlForWizard));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingStorageControlForWizard"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="destination">The backup destination.</param>
        public ImagingStorageControlForWizard(WinImageEngine engine, BackupDestination destination)
            : this()
        {
            // Set after this() has built the controls, overriding the designer's nulls so the
            // inner control's LoadMe and SaveMe have an engine and destination to read.
            this.imagingHistoryControl1.Engine = engine;
            this.imagingHistoryControl1.Destination = destination;
        }
    }
}
