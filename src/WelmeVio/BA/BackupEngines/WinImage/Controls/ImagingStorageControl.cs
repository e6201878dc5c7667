/*
 * Wraps an ImagingHistoryControl in a titled, expandable setting section with a help link. The
 * designer creates the inner control with null Engine and Destination, and the two-argument
 * constructor then passes its arguments through. This gives the inner control's LoadMe and SaveMe
 * an engine to work with.
 */
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Help;
using WelmeVio.Windows.Forms.Components;
using Keys = WelmeVio.BA.Help.Keys;

namespace WelmeVio.BA.BackupEngines.WinImage.Controls
{
    /// <summary>
    /// A stand-alone control for Imaging History storage settings.
    /// </summary>
    public class ImagingStorageControl : ExpandableSettingControl
    {
        /// <summary>
        /// Default title; the attribute names only TitleText, so LocalizeControl applies it to this
        /// control itself.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "TitleText" })]
        protected static string lsTitleText = "Backup storage options";

        #region Designer code

        /// <summary>
        /// Its AllowAutoResize is false here, unlike the wizard version.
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
            this.imagingHistoryControl1 = new WelmeVio.BA.BackupEngines.WinImage.Controls.ImagingHistoryControl();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(514, 31);
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(514, 2);
            this.separator1.SWidth = 514;
            // 
            // imagingHistoryControl1
            // 
            this.imagingHistoryControl1.AllowAutoResize = false;
            this.imagingHistoryControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imagingHistoryControl1.AutoSize = true;
            this.imagingHistoryControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.imagingHistoryControl1.Destination = null;
            this.imagingHistoryControl1.Engine = null;
            this.imagingHistoryControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imagingHistoryControl1.Location = new System.Drawing.Point(35, 37);
            this.imagingHistoryControl1.MinSize = 31;
            this.imagingHistoryControl1.Name = "imagingHistoryControl1";
            this.imagingHistoryControl1.ResizeMargin = 0;
            this.imagingHistoryControl1.ScrollLocked = false;
            this.imagingHistoryControl1.Size = new System.Drawing.Size(235, 76);
            this.imagingHistoryControl1.TabIndex = 4;
            // 
            // ImagingStorageControl
            // 
            this.Controls.Add(this.imagingHistoryControl1);
            this.HelpVisible = true;
            this.Name = "ImagingStorageControl";
            this.SeparatorVisible = false;
            this.Size = new System.Drawing.Size(514, 121);
            this.TitleText = "Backup storage options";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.imagingHistoryControl1, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Designer code

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingStorageControl"/> class.
        /// </summary>
        public ImagingStorageControl()
        {
            this.InitializeComponent();

            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ImagingStorageControl));
            // The help target is looked up in the shared help dictionary under the imaging options
            // key.
            this.HelpLink = HelpFactory.GetHelpDictionary().Get(Keys.Manage.Main.imagingOptions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingStorageControl"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="destination">The backup destination.</param>
        public ImagingStorageControl(WinImageEngine engine, BackupDestination destination)
            : this()
        {
            // Assigned after this() has run InitializeComponent, replacing the null Engine and
            // Destination the designer code set on the inner control.
            this.imagingHistoryControl1.Engine = engine;
            this.imagingHistoryControl1.Destination = destination;
        }
    }
}
