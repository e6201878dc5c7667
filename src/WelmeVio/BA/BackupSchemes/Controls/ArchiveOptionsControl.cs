/*
 * Builds an expandable schedule section whose contents depend on which archive frequencies the
 * given SchOptArchiveDay reports. The constructor always adds a weekly day picker. It then stacks
 * a monthly and a yearly ArchiveDayControl below it, each only when HasMonthly or HasYearly is
 * set, and hands each one its own part of the setting. LoadMe and SaveMe copy the weekly day
 * between the setting and its picker, each before calling the base implementation. HasWeekly
 * decides both the section title and the weekly caption mode.
 */
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Archive Options Section.
	/// </summary>
    [SettingContext("Option section appearing for some schemes for portable destinations", "JS_schd_arch.jpg")]
	public class ArchiveOptionsControl: ExpandableSettingControl
	{
        /// <summary>
        /// Kept out of targeted localization of TitleText because the constructor replaces the
        /// title after localization runs, using one of the two strings below.
        /// </summary>
        [IgnoreTargetedLocalizedSetting( new[] { "TitleText" } )] protected static string lsTitleText = "Archiving options";

        [LocalizedSetting] protected static string lsArchivingOptions = "Archiving options";
        [LocalizedSetting] protected static string lsRotationOptions = "Rotation options";

        #region Constructors
        /// <summary>
		/// Constructor.
		/// </summary>
		public ArchiveOptionsControl(): this(new SchOptArchiveDay(true, true, true))
		{ }

		/// <summary>
		/// The setting passed in is kept for LoadMe and SaveMe, but HasMonthly and HasYearly are
		/// read only here, so the set of child controls is fixed for the life of this control.
		/// </summary>
		public ArchiveOptionsControl(SchOptArchiveDay setting)
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(ArchiveOptionsControl));

            this.HelpLink = HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Main.schedule );

            // A setting without weekly archives is treated as a rotation scheme and gets the
            // Rotation options title and the WeeklyArchivesOn caption. A setting with weekly
            // archives gets Archiving options and MediaOn.
            bool isScheme = !setting.HasWeekly;
            if ( !isScheme )
            {
                this.TitleText = lsArchivingOptions;
            }
            else
            {
                this.TitleText = lsRotationOptions;
            }

            ArchiveDayWeeklyControl.RotationMode displayMode = isScheme ? ArchiveDayWeeklyControl.RotationMode.WeeklyArchivesOn : ArchiveDayWeeklyControl.RotationMode.MediaOn;

			this.setting = setting;

            // Running top offset for the stacked children: with the sizes set below, the weekly
            // picker sits at 45, monthly at 45 + 26 + 5 = 76, and yearly at 76 + 118 + 5 = 199, or
            // at 76 when there is no monthly control.
            int yScrollPos = 45;

            #region Weekly

            this.archiveDayWeeklyControl1 = new ArchiveDayWeeklyControl();
            this.archiveDayWeeklyControl1.Location = new System.Drawing.Point( 30, yScrollPos );
            this.archiveDayWeeklyControl1.Name = "archiveDayWeeklyControl1";
            this.archiveDayWeeklyControl1.Size = new System.Drawing.Size( 364, 26 );
            this.archiveDayWeeklyControl1.TabIndex = 2;

            this.archiveDayWeeklyControl1.SetCaption( displayMode );

            this.Controls.Add( this.archiveDayWeeklyControl1 );

            // Index 0 moves the picker to the front of the z-order, above the children already
            // present, such as the title panel.
            this.Controls.SetChildIndex( this.archiveDayWeeklyControl1, 0 );

            yScrollPos += this.archiveDayWeeklyControl1.Height + 5;

            #endregion

            #region Monthly

            if ( setting.HasMonthly )
            {
                // Edits setting.Monthly directly. Auto-resize is turned off and the size is fixed,
                // and the resulting Height feeds the offset used to place the yearly control.
                this.monthlyArchiveDayControl = new ArchiveDayControl( setting.Monthly, FrequencyType.Monthly );
                this.monthlyArchiveDayControl.AllowAutoResize = false;
                this.monthlyArchiveDayControl.HasChanged = false;
                this.monthlyArchiveDayControl.Location = new System.Drawing.Point( 30, yScrollPos );
                this.monthlyArchiveDayControl.MinSize = 31;
                this.monthlyArchiveDayControl.Name = "monthlyArchiveDayControl";
                this.monthlyArchiveDayControl.ResizeMargin = 0;
                this.monthlyArchiveDayControl.Size = new System.Drawing.Size( 463, 118 );
                this.monthlyArchiveDayControl.TabIndex = 7;

                this.Controls.Add( this.monthlyArchiveDayControl );
                this.Controls.SetChildIndex( this.monthlyArchiveDayControl, 0 );

                yScrollPos += this.monthlyArchiveDayControl.Height + 5;
            }

            #endregion

            #region Yearly

            if ( setting.HasYearly )
            {
                this.yearlyArchiveDayControl = new ArchiveDayControl( setting.Yearly, FrequencyType.Yearly );
                this.yearlyArchiveDayControl.AllowAutoResize = false;
                this.yearlyArchiveDayControl.HasChanged = false;
                this.yearlyArchiveDayControl.Location = new System.Drawing.Point( 30, yScrollPos );
                this.yearlyArchiveDayControl.MinSize = 31;
                this.yearlyArchiveDayControl.Name = "yearlyArchiveDayControl";
                this.yearlyArchiveDayControl.ResizeMargin = 0;
                this.yearlyArchiveDayControl.Size = new System.Drawing.Size( 463, 118 );
                this.yearlyArchiveDayControl.TabIndex = 7;

                this.Controls.Add( this.yearlyArchiveDayControl );
                this.Controls.SetChildIndex( this.yearlyArchiveDayControl, 0 );

                yScrollPos += this.yearlyArchiveDayControl.Height + 5;
            }

            #endregion
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Overrides
        public override void LoadMe()
        {
            // Only the weekly day is moved here. The weekly picker is created in every case, so
            // unlike the monthly and yearly fields it is never null.
            this.archiveDayWeeklyControl1.Value = this.setting.WeeklyArchiveDayOfWeek;

            base.LoadMe();
		}

		public override void SaveMe()
        {
            this.setting.WeeklyArchiveDayOfWeek = this.archiveDayWeeklyControl1.Value;

            base.SaveMe();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size( 514, 31 );
            // 
            // ArchiveOptionsControl
            // 
            this.Expanded = true;
            this.Name = "ArchiveOptionsControl";
            this.Size = new System.Drawing.Size( 514, 46 );
            this.TitleText = "Archiving options";
            this.titlePanel.ResumeLayout( false );
            this.ResumeLayout( false );

        }
        #endregion

        #region Fields
        private SchOptArchiveDay setting;

        private ArchiveDayWeeklyControl archiveDayWeeklyControl1;
        /// <summary>
        /// Null when the setting reported no monthly archives at construction; the yearly field
        /// below follows HasYearly in the same way.
        /// </summary>
        private ArchiveDayControl monthlyArchiveDayControl;
        private ArchiveDayControl yearlyArchiveDayControl;
        private System.ComponentModel.IContainer components;
        #endregion
	}
}
