/*
 * A legend with three rows for onsite, offsite and archived media, each a PoolColorLegendItem
 * docked to the top so the rows stack. The constructor builds the rows, localizes their
 * descriptions, then gives each row a cycle icon. All three rows start hidden, and the owner
 * reveals the ones that apply through the Show properties.
 */
using System.ComponentModel;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
    /// <summary>
    /// Legend for the media storage options.
    /// </summary>
    [WelmeVio.Settings.SettingContextAttribute("Legend/key for media storage options, shown on the scheme description area of the select scheme page of the wizard",@"JS_schd_select_gfs.jpg")]
    public sealed class MediaStorageLegend : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer, WelmeVio.Windows.Forms.Components.ISaveLoadableEndPoint
    {
        /// <summary>
        /// Each row carries a cycle icon rather than a colour swatch, so ImageColor stays
        /// transparent and draws no border.
        /// </summary>
        private PoolColorLegendItem archiveLegendItem;
        private PoolColorLegendItem offsiteLegendItem;
        private PoolColorLegendItem onsiteLegendItem;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The attribute arguments name the row and the property that each static string is meant
        /// to fill when the control is localized.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("archiveLegendItem","Description")]
        private static string lsArchiveLegendItemDescription = "Archived permanently offsite after backup";
        [WelmeVio.Globalization.TargetedLocalizedSetting("offsiteLegendItem","Description")]
        private static string lsOffsiteLegendItemDescription = "Stored offsite, brought onsite as required";
        [WelmeVio.Globalization.TargetedLocalizedSetting("onsiteLegendItem","Description")]
        private static string lsOnsiteLegendItemDescription = "Stored onsite";


        public MediaStorageLegend()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
            // This must run after InitializeComponent, because the row fields are null until that
            // method creates them.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this,typeof(MediaStorageLegend));
            // This runs last because InitializeComponent sets each row's Image to null, which
            // would wipe any icon set earlier.
            SetIcons();

        }
        private void SetIcons()
        {
            // The mapping is fixed: onsite uses cycle3, offsite cycle2 and archive cycle1.
            this.onsiteLegendItem.Image= WelmeVio.BA.Images.MediaImages.GetImage(WelmeVio.BA.Images.CycleType.cycle3);
            this.offsiteLegendItem.Image= WelmeVio.BA.Images.MediaImages.GetImage(WelmeVio.BA.Images.CycleType.cycle2);
            this.archiveLegendItem.Image= WelmeVio.BA.Images.MediaImages.GetImage(WelmeVio.BA.Images.CycleType.cycle1);
        }
        #region properties
        /// <summary>
        /// The getter reads Control.Visible, which also reports false while the legend itself is
        /// not shown, so it cannot reliably read back a value set earlier.
        /// </summary>
        public bool ShowOnsite
        {
            get
            {
                return this.onsiteLegendItem.Visible;
            }
            set
            {
                this.onsiteLegendItem.Visible= value;
            }
        }

        public bool ShowOffsite
        {
            get
            {
                return this.offsiteLegendItem.Visible;
            }
            set
            {
                this.offsiteLegendItem.Visible = value;

            }
        }


        public bool ShowArchive
        {
            get
            {
                return this.archiveLegendItem.Visible;
            }
            set
            {
                this.archiveLegendItem.Visible = value;

            }
        }
        #endregion
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.archiveLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.offsiteLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.onsiteLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.SuspendLayout();
            // 
            // archiveLegendItem
            // 
            this.archiveLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.archiveLegendItem.Description = "Archived permanently offsite after backup";
            this.archiveLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.archiveLegendItem.Image = null;
            this.archiveLegendItem.Location = new System.Drawing.Point(0, 44);
            this.archiveLegendItem.Name = "archiveLegendItem";
            this.archiveLegendItem.Size = new System.Drawing.Size(349, 22);
            this.archiveLegendItem.TabIndex = 5;
            this.archiveLegendItem.Visible = false;
            // 
            // offsiteLegendItem
            // 
            this.offsiteLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.offsiteLegendItem.Description = "Stored offsite, brought onsite as required";
            this.offsiteLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.offsiteLegendItem.Image = null;
            this.offsiteLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.offsiteLegendItem.Location = new System.Drawing.Point(0, 22);
            this.offsiteLegendItem.Name = "offsiteLegendItem";
            this.offsiteLegendItem.Size = new System.Drawing.Size(349, 22);
            this.offsiteLegendItem.TabIndex = 4;
            this.offsiteLegendItem.Visible = false;
            // 
            // onsiteLegendItem
            // 
            this.onsiteLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.onsiteLegendItem.Description = "Stored onsite";
            this.onsiteLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.onsiteLegendItem.Image = null;
            this.onsiteLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.onsiteLegendItem.Location = new System.Drawing.Point(0, 0);
            this.onsiteLegendItem.Name = "onsiteLegendItem";
            this.onsiteLegendItem.Size = new System.Drawing.Size(349, 22);
            this.onsiteLegendItem.TabIndex = 3;
            this.onsiteLegendItem.Visible = false;
            // 
            // MediaStorageLegend
            // 
            this.AllowAutoResize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.archiveLegendItem);
            this.Controls.Add(this.offsiteLegendItem);
            this.Controls.Add(this.onsiteLegendItem);
            this.Name = "MediaStorageLegend";
            this.ResizeMargin = 15;
            this.Size = new System.Drawing.Size(349, 73);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
