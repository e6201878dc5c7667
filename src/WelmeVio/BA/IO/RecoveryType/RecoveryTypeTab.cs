/*
 * A settings tab that hosts a RecoveryType control, built from a backup job and a
 * SystemSelectionsController. The constructor stores both, subscribes to the controller's
 * SystemSelectionsChanged event, then runs Initialize, which creates the inner control and adds it
 * to this container. Each selection change marks the tab as changed and refreshes the inner
 * control. LoadMe and SaveMe pass through to the base container only after initialization.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupJobs;

namespace WelmeVio.BA.IO.RecoveryType
{
    public class RecoveryTypeTab : SettingContainer, ILazyControl, IHaveHelpLink
	{
        #region Variables, Properties and Constructor

        #region Localized variables

        /// <summary>
        /// The static constructor passes this type to LocalizedSettings.Load before any instance
        /// exists; the literal here is the value the code starts with.
        /// </summary>
        [LocalizedSetting]
        public static string lsTabName = @"Recovery type";

        #endregion // Localized variables

        #region Variables

        private bool initialized = false;
		private string helpLink;
        private RecoveryType recoveryTypeCtrl;

        private BackupJob backupJob;
        private SystemSelectionsController controller;
        private System.ComponentModel.IContainer components = null;

        public string HelpLink
		{
			get{ return helpLink; }
			set{ helpLink = value; }
		}

		/// <summary>
		/// Set to true once the control has been initialized
		/// </summary>
		public bool Initialized
		{
			get{ return(initialized); }
			set{ initialized = value; }
		}

        /// <summary>
        /// Reads straight from the inner control, so this is only valid after Initialize has
        /// created it.
        /// </summary>
        public bool BareMetalAvailable
        {
             get { return this.recoveryTypeCtrl.BareMetalAvailable; }
        }

        public bool OnlyOneOptionIsAvailable
        {
            get { return this.recoveryTypeCtrl.OnlyOneOptionIsAvailable; }
        }


        #endregion // Variables

        #region Constructor

        static RecoveryTypeTab()
        {
            LocalizedSettings.Load(typeof(RecoveryTypeTab));
        }

        public RecoveryTypeTab(BackupJob backupJob, SystemSelectionsController controller)
        {
            this.backupJob = backupJob;
            this.controller = controller;


            // maintain changes in local variables when changed somewhere else
            controller.SystemSelectionsChanged += OnSystemSelectionsChanged;

            // The event handler is attached before this call, which is why
            // OnSystemSelectionsChanged checks recoveryTypeCtrl for null.
            if(!this.initialized)
				Initialize();
        }

        #endregion // Constructor

        #endregion // Variables, Properties and Constructor

        #region Public Methods

        /// <summary>
		/// Initialize - creates the recovery type control
		/// </summary>
		public void Initialize()
		{
			// InitializeComponent sets scaling and scrolling on the tab before the child control
			// is added.
			this.initialized = true;
			InitializeComponent();
            
            // The child gets the same job and controller, so both views read one shared selection
            // state.
            recoveryTypeCtrl = new RecoveryType(backupJob, controller);
            Controls.Add(recoveryTypeCtrl);
		}

		public override void LoadMe()
		{
			// Before initialization there is nothing to load, so the call returns without touching
			// the base.
			if ( !this.initialized )
				return;
			
			base.LoadMe();
		}
		
		public override void SaveMe()
		{
			if ( !this.initialized )
				return;
			
			base.SaveMe();
		}

		#endregion // Public Methods

        #region Event handlers

        protected void OnSystemSelectionsChanged(object sender, EventArgs e)
        {
            // The tab is marked changed even when no inner control exists yet.
            HasChanged = true;
            if (this.recoveryTypeCtrl != null)
            {
                this.recoveryTypeCtrl.UpdateFromController();
            }
        }

        #endregion //Event handlers

        #region Component Designer generated code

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
            this.SuspendLayout();
            // 
            // RecoveryTypeTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Name = "RecoveryTypeTab";
            this.ResumeLayout(false);
        }

        #endregion // Component Designer generated code
    }
}
//WelmeVio.BA.IO.RecoveryType
