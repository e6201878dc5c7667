/*
 * Shows a BannerForm listing the backup media of one backup job that can still be prepared for
 * BitLocker encryption. The static constructor loads the localized strings, the instance
 * constructor applies them to the controls, and Setup must then be called with the job to fill the
 * content. Setup either shows a single manual-scheme notice or builds one control per preparable
 * schedule instance and gives them all to a controller that handles the preparation.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using BitLockerPrepare.Properties;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Settings;
using PrineRex.UI.ContentPanels.Job.PrepareMedia;

namespace BitLockerPrepare
{
    public class BitLockerPrepareForm : BannerForm
    {
        /// <summary>
        /// Localized strings for the banner title and window text; they match the Title and Text
        /// values set in InitializeComponent.
        /// </summary>
        [TargetedLocalizedSetting( "Title" )]
        private static string lsTitle = "BitLocker encryption of backup media";
        [TargetedLocalizedSetting( "Text" )]
        private static string lsText = "BitLocker encryption";

        /// <summary>
        /// The job name is formatted into the single {0} placeholder.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsJobInfo = "Job name: {0}";

        [LocalizedSetting]
        [LocalizedSettingVerification("[NEWLINE]")]
        public static string lsHowToPrepareInfo = @"Each drive has to be prepared in PrineRex before it can be encrypted.[NEWLINE]If you need to prepare more drives, open the job in PrineRex and select Prepare media.";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        public static string lsAnotherInstanceRunning = "Another instance of {0} is running.";

        private WelmeVio.Windows.Forms.Components.WarningLabel infoAboutHowToPrepare;

        private FlowSettingContainer contentFlowPanel;

        /// <summary>
        /// Stays null when the job's scheme is ManualBackupScheme, because Setup then creates no
        /// controller.
        /// </summary>
        private DelayedPrepareMediaController controller;
        private DelayedPrepareMediaControl[] items;
        private BackupJob job;

        private IContainer components = null;

        public BitLockerPrepareForm()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl( this, typeof( BitLockerPrepareForm ) );
            Icon = BitLockerPrepare.Properties.Resources.BitLocker;
        }


        // Static ctor will only be called before this class (and it's instances) are used.
        static BitLockerPrepareForm()
        {
            // Runs before any instance exists, so the strings are loaded before the instance
            // constructor localizes the controls.
            LocalizedSettings.Load( typeof( BitLockerPrepareForm ) );
        }


        public void Setup( BackupJob job )
        {
            // Overwrites the "@" placeholder text set in InitializeComponent.
            infoAboutHowToPrepare.Text = LocalizedSettings.SetNewLines( lsHowToPrepareInfo );
            this.job = job;
            Description = string.Format( lsJobInfo, this.job.Name );

            // A manual scheme has no schedule to prepare media for, so only a notice label is
            // shown and items stays null.
            if( this.job.Destination.BackupScheme is ManualBackupScheme )
            {
                contentFlowPanel.Add( new System.Windows.Forms.Label { Text = PrepareMediaContent.lsManualScheme, AutoSize = true, Padding = new System.Windows.Forms.Padding( 3 ) } );
            }
            else
            {
                // Sorts by each instance's next occurrence after now, so the soonest backup is
                // listed first.
                ScheduleInstance[] scheduleInstances = this.job.Destination.BackupScheme.ScheduleInstanceCollection.GetPreparableScheduleInstances()
                    .OrderBy( si => si.Occurrence.GetNextDate( DateTime.Now ) )
                    .ToArray();

                items = new DelayedPrepareMediaControl[scheduleInstances.Length];

                int itemIndex = 0;

                foreach( var scheduleInstance in scheduleInstances )
                {
                    DelayedPrepareMediaControl item = new DelayedPrepareMediaControl(
                        this, scheduleInstance,
                        SettingsBase.CloneLocal(this.job.Destination) );

                    items[itemIndex++] = item;
                    // Because itemIndex is incremented first, the first pass numbers the controls
                    // 1..n.
                    item.TabIndex = itemIndex;
                    item.TabStop = true;
                }

                controller = new DelayedPrepareMediaController( this.job.Destination, items, job.BackupEngine );
                contentFlowPanel.Add( items );

                foreach( var item in items )
                {
                    // After the controls are added to the panel, the tab order is reversed. For
                    // three controls, itemIndex is 3 here, so they get 3, 2 and 1.
                    item.TabIndex = itemIndex--;
                    item.TabStop = true;
                }
                
                // Auto processing is switched on only after all controls exist, have been added to
                // the panel and have their tab order set.
                controller.EnableAutoProcessing = true;
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // components is set to null and nothing in this code assigns it, so it is disposed
            // only if it is non-null.
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( BitLockerPrepareForm ) );
            this.contentFlowPanel = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.infoAboutHowToPrepare = new WelmeVio.Windows.Forms.Components.WarningLabel();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContent
            //
            this.pnlContent.Controls.Add( this.infoAboutHowToPrepare );
            this.pnlContent.Controls.Add( this.contentFlowPanel );
            this.pnlContent.Location = new System.Drawing.Point( 0, 0 );
            this.pnlContent.Size = new System.Drawing.Size( 673, 246 );
            this.pnlContent.Visible = true;
            // 
            // contentFlowPanel
            // 
            this.contentFlowPanel.AllowAutoResize = true;
            this.contentFlowPanel.AlternateBackColor = System.Drawing.SystemColors.ControlLight;
            this.contentFlowPanel.AlternateBackColorActive = true;
            this.contentFlowPanel.AutoScroll = true;
            this.contentFlowPanel.BackColor = System.Drawing.SystemColors.Window;
            this.contentFlowPanel.Comparer = null;
            this.contentFlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentFlowPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( byte )( 0 ) ) );
            this.contentFlowPanel.Location = new System.Drawing.Point( 0, 0 );
            this.contentFlowPanel.Margin = new System.Windows.Forms.Padding( 0 );
            this.contentFlowPanel.MinSize = 31;
            this.contentFlowPanel.Name = "contentFlowPanel";
            this.contentFlowPanel.NormalBackColor = System.Drawing.SystemColors.Window;
            this.contentFlowPanel.ResizeMargin = 0;
            this.contentFlowPanel.ScrollLocked = false;
            this.contentFlowPanel.Size = new System.Drawing.Size( 673, 246 );
            this.contentFlowPanel.TabIndex = 0;
            // 
            // infoAboutHowToPrepare
            // 
            this.infoAboutHowToPrepare.AutoSize = true;
            this.infoAboutHowToPrepare.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.infoAboutHowToPrepare.BackColor = System.Drawing.SystemColors.Window;
            this.infoAboutHowToPrepare.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoAboutHowToPrepare.Location = new System.Drawing.Point( 0, 246-28 );
            this.infoAboutHowToPrepare.Name = "infoAboutHowToPrepare";
            this.infoAboutHowToPrepare.Padding = new System.Windows.Forms.Padding( 3, 3, 0, 5 );
            this.infoAboutHowToPrepare.Size = new System.Drawing.Size( 673, 28 );
            this.infoAboutHowToPrepare.TabIndex = 0;
            this.infoAboutHowToPrepare.Text = "@";
            
            // 
            // BitLockerPrepareForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ButtonsEnabled = false;
            this.ButtonsVisible = false;
            this.CancelButtonEnabled = false;
            this.ClientSize = new System.Drawing.Size( 673, 246 );
            this.ControlBox = true;
            this.CustomButtonEnabled = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size( 550, 200 );
            this.Name = "BitLockerPrepareForm";
            this.ShowInTaskbar = true;
            this.Text = "BitLocker encryption";
            this.Title = "BitLocker encryption of backup media";
            this.pnlContent.ResumeLayout( false );
            this.pnlContent.PerformLayout();
            this.ResumeLayout( false );

        }
        #endregion
    }
}
