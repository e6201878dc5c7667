/*
 * Builds a Windows Forms view of a professional portable rotation: five PoolControl panels laid
 * over the ViewGenericBackupScheme2 base, one per frequency from daily to yearly.
 * InitializeComponent creates each pool with English headings and media lists.
 * LocalizedSettings.LocalizeControl then matches the static fields below to controls by the name,
 * property and index in their TargetedLocalizedSetting attributes. The constructor gives every
 * pool the caller's media icon and redraws it, and Dispose releases the components container
 * before calling the base class.
 */
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
	/// <summary>
	/// 'Professional' backup scheme. This is a Data+ Professional backup scheme.
	/// </summary>
    [SettingContext("Professional portable destination scheme, used in the wizard and when editing a job", "JS_schd_select_portable_prof.jpg")]
    public class ViewPortableProfessional : ViewGenericBackupScheme2
	{
        // Setting attributes
        [TargetedLocalizedSetting("poolControl4", "Heading")]
        protected static string lsPoolControl4Heading = "Quarterly (3)";

        /// <summary>
        /// The monthly pool shares a column with the yearly pool, which sits beneath it, so
        /// changing the item count here may need the yearly pool moved.
        /// </summary>
        [TargetedLocalizedSetting("poolControl3", "Heading")]
        protected static string lsPoolControl3Heading = "Monthly (2)";

        /// <summary>
        /// The bracketed count equals the four weekly MediaItems entries below; the heading and the
        /// items are separate settings, so changing one means editing the other by hand.
        /// </summary>
        [TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Weekly (4)";

        /// <summary>
        /// Pools hold the remaining days, weeks, months and quarters: daily lists Tuesday to
        /// Friday, weekly Weeks 2 to 5, monthly Months 2 and 3, quarterly Quarters 2 to 4, and
        /// yearly one item.
        /// </summary>
        [TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Daily (4)";

        /// <summary>
        /// The yearly pool is 50 pixels high at (214, 80), just below the monthly pool, which ends
        /// at 15 + 63 = 78.
        /// </summary>
        [TargetedLocalizedSetting("poolControl5", "Heading")]
        protected static string lsPoolControl5Heading = "Yearly (1)";

        /// <summary>
        /// Numbering starts at 2 to match the designer array; index 0 is "Quarter 2", not "Quarter
        /// 1".
        /// </summary>
        [TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
        protected static string lsPoolControl4MediaItems_0 = "Quarter 2";

        [TargetedLocalizedSetting("poolControl4", "MediaItems", 1)]
        protected static string lsPoolControl4MediaItems_1 = "Quarter 3";

        /// <summary>
        /// Index 2 fills the third and last slot of the three-item quarterly array that the
        /// designer builds.
        /// </summary>
        [TargetedLocalizedSetting("poolControl4", "MediaItems", 2)]
        protected static string lsPoolControl4MediaItems_2 = "Quarter 4";

        /// <summary>
        /// Indexes 0 and 1 fill the two-entry monthly array, so there is no localized "Month 1"
        /// entry.
        /// </summary>
        [TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "Month 2";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 1)]
        protected static string lsPoolControl3MediaItems_1 = "Month 3";

        /// <summary>
        /// Indexes 0 to 3 map to "Week 2" through "Week 5", the four entries of the weekly array.
        /// </summary>
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Week 3";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Week 4";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Week 5";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Tuesday";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Wednesday";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Thursday";

        /// <summary>
        /// Index 3 is the fourth and last entry of the daily array, which matches the 4 in the
        /// "Daily (4)" heading.
        /// </summary>
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Friday";

        /// <summary>
        /// This is the only yearly item, index 0, and it matches the single-string array in
        /// InitializeComponent.
        /// </summary>
        [TargetedLocalizedSetting("poolControl5", "MediaItems", 0)]
        protected static string lsPoolControl5MediaItems_0 = "Year";

        /// <summary>
        /// Field names must equal the control names given in the TargetedLocalizedSetting
        /// attributes, or localization will not find the control.
        /// </summary>
        PoolControl poolControl4;
	    PoolControl poolControl3;
	    PoolControl poolControl2;
		/// <summary>
		/// Pools 1 to 4 sit in a row, each 100 pixels wide with a 2-pixel gap, at x = 10, 112, 214
		/// and 316; for example, 10 + 100 + 2 = 112.
		/// </summary>
		PoolControl poolControl1;
        PoolControl poolControl5;
        /// <summary>
        /// The InitializeComponent shown here never assigns this container, so it stays null and
        /// Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Tape is the default media icon when no type is given, as with the other portable views.
        /// </summary>
        public ViewPortableProfessional() : this(MediaImagesType.tape) { }

        /// <summary>
		/// Constructor to create a control that supports a given media type.
		/// </summary>
		/// <param name="icon">Dictates which media icon to show.</param>
        public ViewPortableProfessional(MediaImagesType icon) 
        {
            // The pool fields are null until this call creates them, so every later line in the
            // constructor depends on it running first.
            InitializeComponent();

            // LocalizeControl replaces the designer's English text, so it must follow
            // InitializeComponent and precede the redraws below.
            LocalizedSettings.LocalizeControl(this, typeof(ViewPortableProfessional));

            // Set icons.
            poolControl1.MediaIcon = icon;
            // All five pools share the caller's icon, so the view looks the same across pool
            // frequencies.
            poolControl2.MediaIcon = icon;
            poolControl3.MediaIcon = icon;
            poolControl4.MediaIcon = icon;
            poolControl5.MediaIcon = icon;

            // Refresh the groovy pool controls.
            poolControl1.RedrawMe();
            // Redraw follows the icon and text changes so each pool paints with its final
            // settings.
            poolControl2.RedrawMe();
            poolControl3.RedrawMe();
            poolControl4.RedrawMe();
            poolControl5.RedrawMe();
        }

        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is null when the designer adds no non-visual components,
            // hence the check.
            if (disposing && (components != null))
                components.Dispose();

            // This runs whether or not disposing is true, so the base class gets its own cleanup
            // call on both paths after the container is handled.
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl4 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl5 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.SuspendLayout();
            // 
            // poolControl4
            // 
            this.poolControl4.AutoBorderColor = true;
            this.poolControl4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(213)))), ((int)(((byte)(213)))), ((int)(((byte)(255)))));
            this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl4.BorderWidth = 1;
            this.poolControl4.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl4.FrequencyType = FrequencyType.Quarterly;
            this.poolControl4.Heading = "Quarterly (3)";
            this.poolControl4.Location = new System.Drawing.Point(316, 15);
            this.poolControl4.MediaItems = new string[] {
            "Quarter 2",
            "Quarter 3",
            "Quarter 4"};
            this.poolControl4.Name = "poolControl4";
            this.poolControl4.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl4.Size = new System.Drawing.Size(100, 115);
            this.poolControl4.TabIndex = 630;
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl3.FrequencyType = FrequencyType.Monthly;
            this.poolControl3.Heading = "Monthly (2)";
            this.poolControl3.Location = new System.Drawing.Point(214, 15);
            this.poolControl3.MediaItems = new string[] {
            "Month 2",
            "Month 3"};
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl3.Size = new System.Drawing.Size(100, 63);
            this.poolControl3.TabIndex = 629;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl2.FrequencyType = FrequencyType.Weekly;
            this.poolControl2.Heading = "Weekly (4)";
            this.poolControl2.Location = new System.Drawing.Point(112, 15);
            this.poolControl2.MediaItems = new string[] {
            "Week 2",
            "Week 3",
            "Week 4",
            "Week 5"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl2.Size = new System.Drawing.Size(100, 115);
            this.poolControl2.TabIndex = 628;
            this.poolControl2.Resize += new System.EventHandler(this.poolControl2_Resize);
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle3;
            this.poolControl1.FrequencyType = FrequencyType.Daily;
            this.poolControl1.Heading = "Daily (4)";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
            "Tuesday",
            "Wednesday",
            "Thursday",
            "Friday"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl1.Size = new System.Drawing.Size(100, 115);
            this.poolControl1.TabIndex = 626;
            // 
            // poolControl5
            // 
            this.poolControl5.AutoBorderColor = true;
            this.poolControl5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(217)))), ((int)(((byte)(255)))));
            this.poolControl5.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl5.BorderWidth = 1;
            this.poolControl5.CycleIcon = WelmeVio.BA.Images.CycleType.cycle1;
            this.poolControl5.FrequencyType = FrequencyType.Yearly;
            this.poolControl5.Heading = "Yearly (1)";
            this.poolControl5.Location = new System.Drawing.Point(214, 80);
            this.poolControl5.MediaItems = new string[] {
            "Year"};
            this.poolControl5.Name = "poolControl5";
            this.poolControl5.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl5.Size = new System.Drawing.Size(100, 50);
            this.poolControl5.TabIndex = 631;
            // 
            // ViewPortableProfessional
            // 
            this.Controls.Add(this.poolControl5);
            this.Controls.Add(this.poolControl4);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl2);
            this.Controls.Add(this.poolControl1);
            this.Name = "ViewPortableProfessional";
            this.ShowArchive = true;
            this.ShowDaily = true;
            this.ShowMonthly = true;
            this.ShowOffsite = true;
            this.ShowOnsite = true;
            this.ShowQuarterly = true;
            this.ShowWeekly = true;
            this.ShowYearly = true;
            this.Size = new System.Drawing.Size(433, 405);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.poolControl4, 0);
            this.Controls.SetChildIndex(this.poolControl5, 0);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Handler is wired by the designer to poolControl2.Resize; deleting it without removing
        /// that wiring breaks the build.
        /// </summary>
        private void poolControl2_Resize(object sender, EventArgs e) {

        }
    }
}
