/*
 * A legend that pairs a colour swatch with a description for each backup frequency: daily, weekly,
 * monthly, quarterly, yearly and weekly set. The constructor builds six top-docked rows, localizes
 * their descriptions, and then paints each swatch from FrequencyTypeColor. The swatches use the
 * same table that PoolControl uses for its back colour, so the legend matches the pools it
 * explains. Daily sits at the top and weekly set at the bottom. Only the weekly set row starts
 * hidden; owners switch rows on and off through the Show properties.
 */
using System.ComponentModel;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
    /// <summary>
    /// Summary description for PoolColorLegendControl.
    /// </summary>
    [WelmeVio.Settings.SettingContextAttribute("legend/key for media pool options, shown on the scheme description area of the select scheme page of the wizard", "JS_schd_select_gfs.jpg")]
    public sealed class PoolColorLegendControl : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer,WelmeVio.Windows.Forms.Components.ISaveLoadableEndPoint
    {
        /// <summary>
        /// There is one field per frequency. Each is created and placed in InitializeComponent, and
        /// its swatch is recoloured in SetColors.
        /// </summary>
        private PoolColorLegendItem dailyPoolColorLegendItem;
        private PoolColorLegendItem weeklyPoolColorLegendItem;
        private PoolColorLegendItem monthlyPoolColorLegendItem;
        private PoolColorLegendItem quarterlyPoolColorLegendItem;
        private PoolColorLegendItem yearlyPoolColorLegendItem;
        private PoolColorLegendItem weeklySetPoolColorLegendItem;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The attribute arguments map each static string to the Description property of the row it
        /// names.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("yearlyPoolColorLegendItem", "Description")]
        private static string lsYearlyPoolColorLegendItemDescription = "Back up once per year";
        [WelmeVio.Globalization.TargetedLocalizedSetting("quarterlyPoolColorLegendItem", "Description")]
        private static string lsQuarterlyPoolColorLegendItemDescription = "Back up once per quarter";
        [WelmeVio.Globalization.TargetedLocalizedSetting("monthlyPoolColorLegendItem", "Description")]
        private static string lsMonthlyPoolColorLegendItemDescription = "Back up once per month";
        [WelmeVio.Globalization.TargetedLocalizedSetting("weeklyPoolColorLegendItem", "Description")]
        private static string lsWeeklyPoolColorLegendItemDescription = "Back up once per week";
        [WelmeVio.Globalization.TargetedLocalizedSetting("dailyPoolColorLegendItem", "Description")]
        private static string lsDailyPoolColorLegendItemDescription = "Back up each day";
        [WelmeVio.Globalization.TargetedLocalizedSetting("weeklySetPoolColorLegendItem", "Description")]
        private static string lsWeeklySetPoolColorLegendItemDescription = "Weekly backup set";


        public PoolColorLegendControl()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
            // Localization needs the rows to exist, so it comes after InitializeComponent.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(PoolColorLegendControl));

            // InitializeComponent gives every row a transparent ImageColor, which turns off its
            // border. SetColors must run afterwards to give each row its coloured, bordered
            // swatch.
            SetColors();

        }
        private void SetColors()
        {
            // The colours come from FrequencyTypeColor, so changing a colour there changes both
            // this legend and any PoolControl of that frequency.
            this.dailyPoolColorLegendItem.ImageColor= FrequencyTypeColor.Daily;
            this.weeklyPoolColorLegendItem.ImageColor= FrequencyTypeColor.Weekly;
            // This row is set here as well, so its swatch is ready even though the row stays
            // hidden until ShowWeeklySet is true.
            this.weeklySetPoolColorLegendItem.ImageColor = FrequencyTypeColor.WeeklySet;
            this.monthlyPoolColorLegendItem.ImageColor= FrequencyTypeColor.Monthly;
            this.quarterlyPoolColorLegendItem.ImageColor= FrequencyTypeColor.Quarterly;
            this.yearlyPoolColorLegendItem.ImageColor= FrequencyTypeColor.Yearly;
        }
        #region properties
        /// <summary>
        /// Reading the value goes through Control.Visible, so it returns false while the legend
        /// itself is hidden, whatever was last set.
        /// </summary>
        public bool ShowDaily
        {
            get
            {
                return this.dailyPoolColorLegendItem.Visible;
            }
            set
            {
                this.dailyPoolColorLegendItem.Visible = value;
            }
        }

        public bool ShowWeekly
        {
            get
            {
                return this.weeklyPoolColorLegendItem.Visible;
            }
            set
            {
                this.weeklyPoolColorLegendItem.Visible = value;

            }
        }


        public bool ShowMonthly
        {
            get
            {
                return this.monthlyPoolColorLegendItem.Visible;
            }
            set
            {
                this.monthlyPoolColorLegendItem.Visible = value;

            }
        }

        public bool ShowQuarterly
        {
            get
            {
                return this.quarterlyPoolColorLegendItem.Visible;
            }
            set
            {
                this.quarterlyPoolColorLegendItem.Visible = value;

            }
        }

        public bool ShowYearly
        {
            get
            {
                return this.yearlyPoolColorLegendItem.Visible;
            }
            set
            {
                this.yearlyPoolColorLegendItem.Visible = value;

            }
        }
    
        /// <summary>
        /// This is the only row hidden by default. Setting it to true adds a sixth row below
        /// yearly.
        /// </summary>
        public bool ShowWeeklySet
        {
            get
            {
                return this.weeklySetPoolColorLegendItem.Visible;
            }
            set
            {
                this.weeklySetPoolColorLegendItem.Visible = value;

            }
        }
        #endregion
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposing check limits the release of owned components to an explicit Dispose
            // and keeps it off the finalizer path.
            if(disposing)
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
            this.yearlyPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.quarterlyPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.monthlyPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.weeklyPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.dailyPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.weeklySetPoolColorLegendItem = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendItem();
            this.SuspendLayout();
            // 
            // yearlyPoolColorLegendItem
            // 
            this.yearlyPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.yearlyPoolColorLegendItem.Description = "Back up once per year";
            this.yearlyPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.yearlyPoolColorLegendItem.Image = null;
            this.yearlyPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.yearlyPoolColorLegendItem.Location = new System.Drawing.Point(0, 88);
            this.yearlyPoolColorLegendItem.Name = "yearlyPoolColorLegendItem";
            this.yearlyPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.yearlyPoolColorLegendItem.TabIndex = 4;
            // 
            // quarterlyPoolColorLegendItem
            // 
            this.quarterlyPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.quarterlyPoolColorLegendItem.Description = "Back up once per quarter";
            this.quarterlyPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.quarterlyPoolColorLegendItem.Image = null;
            this.quarterlyPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.quarterlyPoolColorLegendItem.Location = new System.Drawing.Point(0, 66);
            this.quarterlyPoolColorLegendItem.Name = "quarterlyPoolColorLegendItem";
            this.quarterlyPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.quarterlyPoolColorLegendItem.TabIndex = 3;
            // 
            // monthlyPoolColorLegendItem
            // 
            this.monthlyPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.monthlyPoolColorLegendItem.Description = "Back up once per month";
            this.monthlyPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.monthlyPoolColorLegendItem.Image = null;
            this.monthlyPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.monthlyPoolColorLegendItem.Location = new System.Drawing.Point(0, 44);
            this.monthlyPoolColorLegendItem.Name = "monthlyPoolColorLegendItem";
            this.monthlyPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.monthlyPoolColorLegendItem.TabIndex = 2;
            // 
            // weeklyPoolColorLegendItem
            // 
            this.weeklyPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.weeklyPoolColorLegendItem.Description = "Back up once per week";
            this.weeklyPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.weeklyPoolColorLegendItem.Image = null;
            this.weeklyPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.weeklyPoolColorLegendItem.Location = new System.Drawing.Point(0, 22);
            this.weeklyPoolColorLegendItem.Name = "weeklyPoolColorLegendItem";
            this.weeklyPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.weeklyPoolColorLegendItem.TabIndex = 1;
            // 
            // dailyPoolColorLegendItem
            // 
            this.dailyPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.dailyPoolColorLegendItem.Description = "Back up each day";
            this.dailyPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.dailyPoolColorLegendItem.Image = null;
            this.dailyPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.dailyPoolColorLegendItem.Location = new System.Drawing.Point(0, 0);
            this.dailyPoolColorLegendItem.Name = "dailyPoolColorLegendItem";
            this.dailyPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.dailyPoolColorLegendItem.TabIndex = 0;
            // 
            // weeklySetPoolColorLegendItem
            // 
            this.weeklySetPoolColorLegendItem.BackColor = System.Drawing.Color.Transparent;
            this.weeklySetPoolColorLegendItem.Description = "Weekly backup set";
            this.weeklySetPoolColorLegendItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.weeklySetPoolColorLegendItem.Image = null;
            this.weeklySetPoolColorLegendItem.ImageColor = System.Drawing.Color.Transparent;
            this.weeklySetPoolColorLegendItem.Location = new System.Drawing.Point(0, 110);
            this.weeklySetPoolColorLegendItem.Name = "poolColorLegendItem1";
            this.weeklySetPoolColorLegendItem.Size = new System.Drawing.Size(388, 22);
            this.weeklySetPoolColorLegendItem.TabIndex = 5;
            this.weeklySetPoolColorLegendItem.Visible = false;
            // 
            // PoolColorLegendControl
            // 
            this.AllowAutoResize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.weeklySetPoolColorLegendItem);
            this.Controls.Add(this.yearlyPoolColorLegendItem);
            this.Controls.Add(this.quarterlyPoolColorLegendItem);
            this.Controls.Add(this.monthlyPoolColorLegendItem);
            this.Controls.Add(this.weeklyPoolColorLegendItem);
            this.Controls.Add(this.dailyPoolColorLegendItem);
            this.Name = "PoolColorLegendControl";
            this.ResizeMargin = 15;
            this.Size = new System.Drawing.Size(388, 118);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
