/*
 * Shows a portable "N week daily" scheme as three side-by-side pool controls, each holding five
 * weekday media items, with a bold label of equals signs between the second and third standing for
 * the weeks in between. The static string fields hold the default headings and item names, and
 * each setting attribute names a pool control, a property and, for media items, an index. The
 * constructor builds the controls, localizes them, applies the chosen media icon to all three
 * pools and then redraws them. The parameterless constructor uses the tape icon.
 */
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
	/// <summary>'N' week daily portable destination scheme view.</summary>
	[SettingContext("Portable destination scheme: 'N' week daily, used in the wizard and when editing a job", "JS_schd_select_portable_nweekday.jpg")]
	public class ViewPortableNWeekDaily : ViewGenericBackupScheme2
	{
        // Setting attributes
        [TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Week 1 (5)";

        [TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Week 2 (5)";

        [TargetedLocalizedSetting("poolControl3", "Heading")]
        protected static string lsPoolControl3Heading = "Week N (5)";

        /// <summary>
        /// The index picks the position in MediaItems, so 0 to 4 follow the Monday-to-Friday order
        /// of the array set in InitializeComponent.
        /// </summary>
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Monday 1";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Tuesday 1";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Wednesday 1";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Thursday 1";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 4)]
        protected static string lsPoolControl1MediaItems_4 = "Friday 1";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Monday 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Tuesday 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Wednesday 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Thursday 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 4)]
        protected static string lsPoolControl2MediaItems_4 = "Friday 2";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "Monday N";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 1)]
        protected static string lsPoolControl3MediaItems_1 = "Tuesday N";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 2)]
        protected static string lsPoolControl3MediaItems_2 = "Wednesday N";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 3)]
        protected static string lsPoolControl3MediaItems_3 = "Thursday N";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 4)]
        protected static string lsPoolControl3MediaItems_4 = "Friday N";

		/// <summary>
		/// The Name given to each pool control in InitializeComponent matches the first argument of
		/// the setting attributes above, so keep the two in step when renaming.
		/// </summary>
		PoolControl poolControl3;
	    PoolControl poolControl2;
		PoolControl poolControl1;
        Label label2;
		/// <summary>
		/// Never assigned in the code shown, so it stays null unless the designer adds components.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Chains to the icon constructor so both paths share one setup sequence.
        /// </summary>
        public ViewPortableNWeekDaily() : this(MediaImagesType.tape) { }

        public ViewPortableNWeekDaily(MediaImagesType icon)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Localization must follow InitializeComponent, since the controls it targets exist
			// only after that call.
			LocalizedSettings.LocalizeControl(this, typeof(ViewPortableNWeekDaily));

			// Set icons.
            poolControl1.MediaIcon = icon;
			// The same icon goes to all three pools so the weeks look alike.
			poolControl2.MediaIcon = icon;
			poolControl3.MediaIcon = icon;
			
			// Refresh the groovy pool controls.
			poolControl1.RedrawMe();
			// Redraw comes after the icon assignments so each pool repaints with the new icon
			// rather than the designer default.
			poolControl2.RedrawMe();
            poolControl3.RedrawMe();
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose(bool disposing)
		{
			// The null check matters because components may never be created.
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl1.FrequencyType = FrequencyType.Daily;
            this.poolControl1.Heading = "Week 1 (5)";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
        "Monday 1",
        "Tuesday 1",
        "Wednesday 1",
        "Thursday 1",
        "Friday 1"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl1.Size = new System.Drawing.Size(110, 115);
            this.poolControl1.TabIndex = 634;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl2.FrequencyType = FrequencyType.Daily;
            this.poolControl2.Heading = "Week 2 (5)";
            this.poolControl2.Location = new System.Drawing.Point(122, 15);
            this.poolControl2.MediaItems = new string[] {
        "Monday 2",
        "Tuesday 2",
        "Wednesday 2",
        "Thursday 2",
        "Friday 2"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl2.Size = new System.Drawing.Size(113, 115);
            this.poolControl2.TabIndex = 637;
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl3.FrequencyType = FrequencyType.Daily;
            this.poolControl3.Heading = "Week N (5)";
            this.poolControl3.Location = new System.Drawing.Point(297, 15);
            this.poolControl3.MediaItems = new string[] {
        "Monday N",
        "Tuesday N",
        "Wednesday N",
        "Thursday N",
        "Friday N"};
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
            this.poolControl3.Size = new System.Drawing.Size(113, 115);
            this.poolControl3.TabIndex = 638;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(238, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 15);
            this.label2.TabIndex = 640;
            this.label2.Text = "= = = = = = = = = ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ViewPortableNWeekDaily
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl1);
            this.Controls.Add(this.poolControl2);
            this.Name = "ViewPortableNWeekDaily";
            this.ShowDaily = true;
            this.ShowOffsite = true;
            this.Size = new System.Drawing.Size(428, 405);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);

        }
        #endregion
	}
}
