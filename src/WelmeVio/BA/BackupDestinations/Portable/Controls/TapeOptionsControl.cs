/*
 * Settings control for a tape backup destination: it picks a tape library and media pool and sets
 * the eject and hardware-compression options. LoadMe fills both combo boxes with a placeholder
 * entry built from the saved setting, so real devices appear only after detection. Detection
 * starts from the Detect button or from the first click on either combo box. It runs on a
 * background worker that checks the RSM service and queries Library.GetTapeLibraries, and a timer
 * ends it if it runs too long. The completion handler rebuilds the library list and resets the
 * shared detection state. SaveMe writes the selection back to the setting, and ValidateMe rejects
 * placeholders that carry no value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Management;

using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Components;
using IDesign.Threading;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.SupportedApplications;

using WelmeVio.BA.ServiceProcess;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
	/// <summary>
	/// The attribute gives this control a description and an image for its settings context.
	/// </summary>
	[SettingContextAttribute( "Tape options, used in the wizard", "JS_desttape.jpg" )]
	public sealed class TapeOptionsControl : SettingContainer, ISaveLoadableEndPoint
	{
        #region Helper Methods

        
        /// <summary>
        /// Ends a detection that has run past the timeout. The completion handler is unhooked first
        /// so the worker's own completion cannot run it a second time. It is then called directly
        /// with a TimeoutException carrying lsDetectTimeoutMessage, so it takes the timer, the
        /// popup and an empty library list from detectArguments.
        /// </summary>
        private void CancelDetect( Timer timerToCancel )
        {
            //  this is a reentrant call, so it must have come from the timer
            bgDetectTapeWorker.RunWorkerCompleted -= bgWorker_RunWorkerCompleted;
            // The completion handler is already unhooked, so the worker's own completion no longer
            // reaches this control, even if its work still finishes later.
            bgDetectTapeWorker.CancelAsync();

            // The timer comes from the Tick sender through an "as" cast; a null sender skips the
            // forced completion, and then the control stays disabled and the worker field stays
            // set.
            if( timerToCancel != null )
            {
                // With an error the handler reads no result: the timer and popup to close come
                // from detectArguments, set in StartDetect.
                bgWorker_RunWorkerCompleted( this,
                    new RunWorkerCompletedEventArgs( null,
                        new System.TimeoutException( lsDetectTimeoutMessage ), false ) );
            }
        }

        /// <summary>
        /// Synchronized locks the instance for the whole call, so the button and both combo clicks
        /// enter one at a time; with the worker null check below, at most one detection runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        private void StartDetect()
        {
            if( BasicPreferences.SupportMode )  // don't attempt to detect during support mode builds otherwise it breaks
            {
                return;
            }

            try
            {
                // A false result means RSM is treated as not installed, and IsRSMServiceOK has
                // already logged it and shown a message.
                if( !IsRSMServiceOK() )
                {
                    return;
                }
            }
            catch( RSMException )
            {
                // IsRSMServiceOK throws RSMException only when the service's startup type is
                // Disabled.
                MessageBox.Show( lsRSMDisabled );
                return;
            }

            // The worker field is non-null from here until the completion handler clears it, so a
            // second request during a detection does nothing.
            if( bgDetectTapeWorker != null )
            {
                return;
            }

            HasChanged = true;
            // The control stays disabled until the completion handler sets Enabled back to true.
            Enabled = false;
            //  detect the tape drives

            ProgressPopup popup = new ProgressPopup( lsAutodetectPopup );
            popup.TopMost = true;
            popup.WaitInMilliseconds = 1000;
            popup.Display( this );

            // The timer is the only timeout: if it ticks before the worker completes,
            // detectTapeTimer_Tick calls CancelDetect; if the worker completes first, the handler
            // stops and disposes it.
            Timer detectTapeTimer = new Timer();
            detectTapeTimer.Interval = TAPEDRIVE_DETECT_TIMEOUT;
            detectTapeTimer.Tick += new EventHandler( detectTapeTimer_Tick );
            detectTapeTimer.Start();

            // The argument array is [timer, popup]. DoWork returns the same two plus the library
            // list at index 2, the layout that the completion handler relies on, and that
            // detectArguments has for a completion with an error.
            detectArguments = new object[] { detectTapeTimer, popup, new Library[0] };
            bgDetectTapeWorker = new BackgroundWorker();
            bgDetectTapeWorker.DoWork += new DoWorkEventHandler( bgWorker_DoWork );
            bgDetectTapeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( bgWorker_RunWorkerCompleted );
            bgDetectTapeWorker.RunWorkerAsync( new object[] { detectTapeTimer, popup } );
        }

        /// <summary>
        /// There are three outcomes: a Disabled startup type throws RSMException to the caller;
        /// "Not Found", or any Windows version other than 2000, XP or 2003, logs, shows a message
        /// and returns false; any other failure is logged and returns true, so detection goes on.
        /// </summary>
        public static bool IsRSMServiceOK()
        {
            try
            {
                try
                {
                    if( BAService.GetStartupType( BAServiceType.RSM ) == "Disabled" )
                    {
                        throw new RSMException( -2, "Removable Storage service is disabled" );
                    }
                    return true;
                }
                catch( ManagementException managementException )
                {
                    // Off the three listed versions, every ManagementException counts as "not
                    // installed", whatever its message.
                    if( managementException.Message == "Not Found" ||
                        ( WindowsInfo.Instance.WindowsVersion != WindowsVersion.Windows2003 &&
                        WindowsInfo.Instance.WindowsVersion != WindowsVersion.WindowsXP &&
                        WindowsInfo.Instance.WindowsVersion != WindowsVersion.Windows2000 ) )
                    {
                        string errorMessage = string.Format( lsRSMNotInstalled, managementException.Message );
                        EventLog.LogError( ErrorLevel.Error, thisLogCategory.Category, "TapeOptionsControl.StartDetect", errorMessage, managementException );
                        MessageBox.Show( errorMessage );
                        return false;
                    }

                    //  presumably the service died horribly
                    throw;
                }
            }
            catch( RSMException )
            {
                // This rethrow is listed before the general catch, so the Disabled case reaches
                // StartDetect instead of being logged and turned into true below.
                throw;
            }
            catch( Exception e )
            {
                //  could be a problem with the WMI call - proceed and hope for the best
                string errorMessage = string.Format( lsUnableToDetermineTheStatusOfTheRSMServiceFormat, e.Message );
                EventLog.LogError( ErrorLevel.Error, thisLogCategory.Category, "TapeOptionsControl.StartDetect", errorMessage, e );
                return true;
            }
        }


        /// <summary>
        /// Runs on the worker, so an exception thrown here reaches the completion handler as
        /// e.Error, and the handler then reads detectArguments instead of e.Result.
        /// </summary>
        private void bgWorker_DoWork( object sender, DoWorkEventArgs e )
        {
            // Only a stopped service is started; the 30000 passed to ServiceStart is its wait
            // limit, and a failed start is swallowed so the library query still runs.
            if( BAService.GetServiceStatus( BAServiceType.RSM ) == ServiceControllerStatus.Stopped )
            {
                try
                {
                    BAService.ServiceStart( BAServiceType.RSM, 30000 );
                }
                catch
                {
                }
            }

            Timer t = (Timer)( (object[])e.Argument )[0];
            ProgressPopup popup = (ProgressPopup)( (object[])e.Argument )[1];
            // The result array is built before the query, so a completion without error always
            // finds the timer, the popup and a list at index 2.
            e.Result = new object[] { t, popup, new Library[0] };

            Library[] Retval = Library.GetTapeLibraries( false );


            // The retries run only when the first, non-refreshing query found something; an empty
            // first result is returned as it is.
            if( Retval.Length > 0 )
            {
                //  we've found some tapes, but we can't find the drive.  This could be because the RSM database is only partially populated.
                //  Excessively call Library.GetTapeLibraries until either a) we've found a tape drive, or b) we've tried 4 times.
                for( int i = 0; i < 4; i++ )
                {
                    // Each retry passes true, and the first non-empty answer ends the loop at
                    // once.
                    Retval = Library.GetTapeLibraries( true );
                    if( Retval.Length != 0 )
                    {
                        break;
                    }
                    // The sleep follows every empty attempt, the fourth included, so the worst
                    // case is four extra queries and 20000 ms of sleep. Retval then holds the last
                    // answer, which can be empty even though the first query found libraries.
                    System.Threading.Thread.Sleep( 5000 );
                }

                //  if we've still not been able to find a device, that's OK - maybe the tape device really wasn't found.  
                //  We will display a message to the user saying that maybe there aren't any tape devices.
            }

            ( (object[])e.Result )[2] = Retval;
        }

        /// <summary>
        /// Runs for a normal completion and for the forced one from CancelDetect. It closes the
        /// timer and popup, reports any error or empty result, rebuilds cboLibrary with the
        /// placeholder at index 0, picks a selection and clears the detection state.
        /// </summary>
        private void bgWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // A completion with an error carries no usable result, so the timer and popup come
            // from detectArguments, set in StartDetect.
            object[] results = ( e.Error == null ) ? (object[])e.Result : detectArguments;
            Timer t = (Timer)results[0];
            ProgressPopup popup = (ProgressPopup)results[1];
            Library[] libraryList = (Library[])results[2];

            // Stopping the timer here keeps a late Tick from calling CancelDetect after a normal
            // completion.
            if( t != null )
            {
                t.Stop();
                t.Dispose();
                t = null;
            }

            if( popup != null )
            {
                popup.UnDisplay();
                popup.Close();
                popup = null;
            }

            if( e.Error != null )
            {
                ErrorPopup.Show( PopupErrorType.Error, string.Format( lsAutodetectFail, e.Error.Message ), false, true );
            }
            else if( libraryList.Length == 0 )
            {
                ErrorPopup.Show( lsNoTapesDetectedTitle, lsNoDevices, false, false, this.FindForm() );
            }

            // The list is rebuilt even after an error or empty result, leaving only the
            // placeholder in that case.
            cboLibrary.Items.Clear();
            cboLibrary.Items.Add( dummyLibrary );

            //  populate the list of libraries; set cboLibrary.SelectedIndex to the library that we already had, if possible (either the one saved, or a new one if it meets criteria)

            int newSelectedIndex = -1;
            foreach( Library library in libraryList )
            {
                cboLibrary.Items.Add( library );
                // A match on the saved Guid wins over the name; if several libraries share it, the
                // last one is kept.
                if( setting.LibraryGuid == library.Guid )
                {
                    // For example, with the placeholder at 0 and the matching library added
                    // second, Count is 3, so the index is 2.
                    newSelectedIndex = cboLibrary.Items.Count - 1;
                }
            }

            if( newSelectedIndex >= 0 )
            {
                // Setting SelectedIndex raises cboLibrary_SelectedIndexChanged, which fills the
                // media pool list from this library.
                cboLibrary.SelectedIndex = newSelectedIndex;

                //  update the dummy entry
                dummyLibrary = new DummyLibrary( lsDefaultEntryList, System.Guid.Empty, System.Guid.Empty, false, true );
                // The placeholder is swapped for a fresh prompt entry, so the saved name stays out
                // of the list once the real library is found.
                cboLibrary.Items[0] = dummyLibrary;
            }
            else if( setting.LibraryName == string.Empty )
            {
                //  use the first library found if there is one
                if( cboLibrary.Items.Count > 1 )
                {
                    // With nothing saved, the first detected library is chosen at index 1; index 0
                    // is always the placeholder.
                    cboLibrary.SelectedIndex = 1;       //  first nondummy item
                }
                else
                {
                    cboLibrary.SelectedIndex = 0;
                }
            }
            else
            {
                //  unable to find saved library & we're in stand-alone mode; set dummy to editable
                dummyLibrary.IsEditable = true;
                // The saved name was not found, so its placeholder from LoadMe stays selected but
                // can now be edited, which SetComboboxDropDownStyles turns into a typable box.
                cboLibrary.SelectedIndex = 0;
            }

            Enabled = true;
            // The styles follow the final selection and the placeholder's IsEditable flag, both of
            // which may have changed above.
            SetComboboxDropDownStyles();

            hasAutodetected = true;
            // Clearing the worker field lets StartDetect run again, and hasAutodetected stops the
            // combo clicks from starting detection by themselves.
            bgDetectTapeWorker = null;
            detectArguments = null;
        }
        #endregion

		/// <summary>
		/// The setting is kept and read again by LoadMe, SaveMe and detection; hasAutodetected
		/// starts false, so the first combo click starts detection.
		/// </summary>
		public TapeOptionsControl( SingleTapeDrive setting )
		{
			InitializeComponent();
            LocalizedSettings.LocalizeControl( this, typeof( TapeOptionsControl ) );

            // The combo box shows the Name property of whatever items it holds, both real
            // libraries and the placeholder.
            cboLibrary.DisplayMember = "Name";
			this.setting = setting;
            hasAutodetected = false;
		}


		#region ISaveLoadableEndPoint Members

		/// <summary>
		/// The designer leaves the control disabled, so it is enabled here. Both branches put
		/// exactly one placeholder in each combo and select it, which raises SelectedIndexChanged
		/// and resets the media pool list.
		/// </summary>
		public override void LoadMe()
		{
			this.Enabled = true;
			this.chkEject.Checked = this.setting.EjectAfterBackup;
			this.chkHardwareCompression.Checked = this.setting.HardwareCompression;

            cboLibrary.Items.Clear();
            cboMediaPool.Items.Clear();

            // With no saved library the placeholders show prompt text, and the user has to detect
            // before real media pools appear.
            if( setting.LibraryName == string.Empty )
            {
                //  We need to create a dummy library so that the user has to manually autodetect 
                //  in order to access the media pools
                dummyLibrary = new DummyLibrary( lsDefaultEntryList, System.Guid.Empty, System.Guid.Empty, false, true );
                dummyMediaPool = new DummyMediaPool( lsDefaultEntry, false );
                cboLibrary.Items.Add( dummyLibrary );
                cboMediaPool.Items.Add( dummyMediaPool );

                cboLibrary.SelectedIndex = 0;
            }
            else
            {
                // A saved library is shown from the saved name and Guids alone, without touching
                // the hardware, so SaveMe can write the same values back unchanged.
                dummyLibrary = new DummyLibrary( this.setting.LibraryName, this.setting.LibraryGuid, this.setting.TapeDriveGuid, true, false );
                dummyMediaPool = new DummyMediaPool( this.setting.MediaPoolName, true );
                cboLibrary.Items.Add( dummyLibrary );
                cboMediaPool.Items.Add( dummyMediaPool );

                cboLibrary.SelectedIndex = 0;
            }

            // Each load clears the detection flag, so the next click on a combo detects again.
            hasAutodetected = false;
            SetComboboxDropDownStyles();
			
			base.LoadMe();
		}

        /// <summary>
        /// Only a selected placeholder marked editable makes the boxes typable: the library becomes
        /// DropDown and the media pool Simple. Every other case is list-only.
        /// </summary>
        private void SetComboboxDropDownStyles()
        {
            //  Once dummy media pools are set to editable mode, we
            //  need to allow the library to be editable too (dropdown instead of dropdownlist)
            //  This is so that the user can manually enter a library name if they wish to
            if( cboLibrary.SelectedItem is DummyLibrary )
            {
                if( dummyLibrary.IsEditable )
                {
                    cboLibrary.DropDownStyle = ComboBoxStyle.DropDown;
                    cboMediaPool.DropDownStyle = ComboBoxStyle.Simple;
                }
                else
                {
                    cboLibrary.DropDownStyle = ComboBoxStyle.DropDownList;
                    cboMediaPool.DropDownStyle = ComboBoxStyle.DropDownList;
                }
            }
            else
            {
                cboLibrary.DropDownStyle = ComboBoxStyle.DropDownList;
                cboMediaPool.DropDownStyle = ComboBoxStyle.DropDownList;                   
            }
        }

		/// <summary>
		/// A real Library supplies its name, its Guid and the Guid of its first tape drive; a
		/// library with no drives leaves the saved TapeDriveGuid as it was.
		/// </summary>
		public override void SaveMe()
		{
			setting.EjectAfterBackup = this.chkEject.Checked;
			setting.HardwareCompression = this.chkHardwareCompression.Checked;

            if( cboLibrary.SelectedItem is Library )
            {
                Library library = (Library)cboLibrary.SelectedItem;
                setting.LibraryName = library.Name;
                setting.LibraryGuid = library.Guid;

                TapeDrive[] tapeDrives = library.GetTapeDrives();
                if( tapeDrives.Length > 0 )
                {
                    setting.TapeDriveGuid = tapeDrives[0].Guid;
                }
            }
            else
            {
                // With the placeholder selected, its fields are saved, including any name typed in
                // through cboLibrary_TextChanged.
                setting.LibraryName = dummyLibrary.Name;
                setting.LibraryGuid = dummyLibrary.LibraryGuid;
                setting.TapeDriveGuid = dummyLibrary.TapeDriveGuid;
            }
            EventLog.LogDebug( base.LogCategory.Category, String.Format( "SaveMe TAPE: {0}/{1}", setting.LibraryName, setting.MediaPoolName ) );
            // The media pool is saved from the box's text, so typed text and a listed entry are
            // saved the same way.
            setting.MediaPoolName = cboMediaPool.Text;

			base.SaveMe();
		}


		/// <summary>
		/// Only placeholders with no value add an error; a real library or media type always
		/// passes. The final result comes from the base class, with the added messages.
		/// </summary>
		public override bool ValidateMe( List<string> errorStringList, ref bool abortValidation, ref bool disableBypass )
		{
            if( cboLibrary.SelectedItem is DummyLibrary &&
                !( (DummyLibrary)cboLibrary.SelectedItem ).HasValue )
            {
                errorStringList.Add( vsDevice );
            }

            if( cboMediaPool.SelectedItem is DummyMediaPool &&
                !( (DummyMediaPool)cboMediaPool.SelectedItem ).HasValue )
            {
                errorStringList.Add( vsMediaPool );
            }
			return base.ValidateMe( errorStringList, ref abortValidation, ref disableBypass );
		}

		#endregion


		#region Event Handlers

        /// <summary>
        /// Fires once the timeout passes with detection still running, and hands its own timer to
        /// CancelDetect.
        /// </summary>
        private void detectTapeTimer_Tick( object sender, EventArgs e )
        {
            CancelDetect( sender as Timer );
        }

        private void btnDetect_Click( object sender, EventArgs e )
        {
            StartDetect();
        }

        /// <summary>
        /// Any selection marks the control changed. A real library refills the media pool list from
        /// its TapeMediaTypes; a placeholder resets it to the media pool placeholder.
        /// </summary>
        private void cboLibrary_SelectedIndexChanged( object sender, EventArgs e )
        {
            HasChanged = true;

            if( cboLibrary.SelectedItem is Library )
            {
                cboLibrary.DropDownStyle = ComboBoxStyle.DropDownList;
                Library library = (Library)cboLibrary.SelectedItem;

                cboMediaPool.Items.Clear();
                foreach( MediaType mediaType in library.TapeMediaTypes )
                {
                    cboMediaPool.Items.Add( mediaType );
                    // The saved media pool name is matched by name; if several share it, the last
                    // one is selected.
                    if( setting.MediaPoolName == mediaType.Name )
                    {
                        cboMediaPool.SelectedIndex = cboMediaPool.Items.Count - 1;
                    }
                }
                cboMediaPool.DropDownStyle = ComboBoxStyle.DropDownList;

                // Without a match the first media type is chosen, so a library with at least one
                // type never leaves the pool box empty.
                if( cboMediaPool.SelectedIndex == -1 && cboMediaPool.Items.Count > 0 )
                {
                    cboMediaPool.SelectedIndex = 0;
                }
            }
            else
            {
                // Both branches below do the same thing; what differs is the style chosen by
                // SetComboboxDropDownStyles at the end.
                DummyLibrary selectedDummy = (DummyLibrary)cboLibrary.SelectedItem;
                if( selectedDummy.IsEditable )
                {
                    cboMediaPool.Items.Clear();
                    cboMediaPool.Items.Add( dummyMediaPool );
                    cboMediaPool.SelectedIndex = 0;
                }
                else
                {
                    cboMediaPool.Items.Clear();
                    cboMediaPool.Items.Add( dummyMediaPool );
                    cboMediaPool.SelectedIndex = 0;
                }
            }

            SetComboboxDropDownStyles();
        }

        private void cboMediaPool_SelectedIndexChanged( object sender, EventArgs e )
        {
            HasChanged = true;

            // A real media type is list-only; a placeholder makes the box typable.
            if( cboMediaPool.SelectedItem is MediaType )
            {
                cboMediaPool.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else
            {
                cboMediaPool.DropDownStyle = ComboBoxStyle.Simple;
            }
        }

        private void chkHardwareCompression_CheckedChanged( object sender, EventArgs e )
        {
            HasChanged = true;
        }

        private void chkVerify_CheckedChanged( object sender, EventArgs e )
        {
            HasChanged = true;
        }

        private void chkRetension_CheckedChanged( object sender, EventArgs e )
        {
            HasChanged = true;
        }

        private void chkEject_CheckedChanged( object sender, EventArgs e )
        {
            HasChanged = true;
        }

        private void cboLibrary_TextChanged( object sender, EventArgs e )
        {
            // Typed text goes into the placeholder's Name; assigning Items[0] again makes the list
            // show the new text.
            if( cboLibrary.SelectedItem is DummyLibrary || cboLibrary.SelectedItem == null )
            {
                dummyLibrary.Name = cboLibrary.Text;
                cboLibrary.Items[0] = dummyLibrary;
            }
        }

        private void cboMediaPool_TextChanged( object sender, EventArgs e )
        {
            // This mirrors the library case for the media pool placeholder.
            if( cboMediaPool.SelectedItem is DummyMediaPool || cboMediaPool.SelectedItem == null )
            {
                dummyMediaPool.Name = cboMediaPool.Text;
                cboMediaPool.Items[0] = dummyMediaPool;
            }
        }

        private void cboLibrary_Click( object sender, EventArgs e )
        {
            // Clicking either combo detects only until one detection has completed, or again after
            // each LoadMe.
            if( !hasAutodetected )
            {
                StartDetect();
            }
        }

        private void cboMediaPool_Click( object sender, EventArgs e )
        {
            if( !hasAutodetected )
            {
                StartDetect();
            }
        }

		#endregion


		#region Disposing

		/// <summary>
		/// Only the designer's components container is disposed here; the detection timer and popup
		/// are disposed by the completion handler.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout; it leaves the control disabled until LoadMe and hides label1.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkHardwareCompression = new System.Windows.Forms.CheckBox();
			this.btnDetect = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.cboMediaPool = new System.Windows.Forms.ComboBox();
			this.mediaPoolLabel = new System.Windows.Forms.Label();
			this.cboLibrary = new System.Windows.Forms.ComboBox();
			this.deviceNameLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.chkEject = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// chkHardwareCompression
			// 
			this.chkHardwareCompression.AutoSize = true;
			this.chkHardwareCompression.Checked = true;
			this.chkHardwareCompression.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkHardwareCompression.Location = new System.Drawing.Point( 6, 60 );
			this.chkHardwareCompression.Name = "chkHardwareCompression";
			this.chkHardwareCompression.Size = new System.Drawing.Size( 356, 17 );
			this.chkHardwareCompression.TabIndex = 5;
			this.chkHardwareCompression.Text = "Enable Hardware Compression - where supported by your tape drive";
			this.chkHardwareCompression.UseVisualStyleBackColor = true;
			this.chkHardwareCompression.CheckedChanged += new System.EventHandler( this.chkHardwareCompression_CheckedChanged );
			// 
			// btnDetect
			// 
			this.btnDetect.AutoSize = true;
			this.btnDetect.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 0 ) ) ) ), ( (int)( ( (byte)( 236 ) ) ) ), ( (int)( ( (byte)( 233 ) ) ) ), ( (int)( ( (byte)( 216 ) ) ) ) );
			this.btnDetect.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDetect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDetect.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.btnDetect.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnDetect.Location = new System.Drawing.Point( 410, 4 );
			this.btnDetect.MinimumSize = new System.Drawing.Size( 75, 0 );
			this.btnDetect.Name = "btnDetect";
			this.btnDetect.Size = new System.Drawing.Size( 75, 23 );
			this.btnDetect.TabIndex = 2;
			this.btnDetect.Text = "Detect";
			this.btnDetect.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnDetect.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
			this.btnDetect.UseVisualStyleBackColor = true;
			this.btnDetect.Click += new System.EventHandler( this.btnDetect_Click );
			// 
			// cboMediaPool
			// 
			this.cboMediaPool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMediaPool.FormattingEnabled = true;
			this.cboMediaPool.Location = new System.Drawing.Point( 105, 30 );
			this.cboMediaPool.Name = "cboMediaPool";
			this.cboMediaPool.Size = new System.Drawing.Size( 300, 21 );
			this.cboMediaPool.TabIndex = 4;
			this.cboMediaPool.SelectedIndexChanged += new System.EventHandler( this.cboMediaPool_SelectedIndexChanged );
			this.cboMediaPool.TextChanged += new System.EventHandler( this.cboMediaPool_TextChanged );
			this.cboMediaPool.Click += new System.EventHandler( this.cboMediaPool_Click );
			// 
			// mediaPoolLabel
			// 
			this.mediaPoolLabel.AutoSize = true;
			this.mediaPoolLabel.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.mediaPoolLabel.Location = new System.Drawing.Point( 5, 34 );
			this.mediaPoolLabel.Name = "mediaPoolLabel";
			this.mediaPoolLabel.Size = new System.Drawing.Size( 62, 13 );
			this.mediaPoolLabel.TabIndex = 3;
			this.mediaPoolLabel.Text = "Media pool:";
			// 
			// cboLibrary
			// 
			this.cboLibrary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboLibrary.FormattingEnabled = true;
			this.cboLibrary.Location = new System.Drawing.Point( 105, 5 );
			this.cboLibrary.Name = "cboLibrary";
			this.cboLibrary.Size = new System.Drawing.Size( 300, 21 );
			this.cboLibrary.TabIndex = 1;
			this.cboLibrary.SelectedIndexChanged += new System.EventHandler( this.cboLibrary_SelectedIndexChanged );
			this.cboLibrary.TextChanged += new System.EventHandler( this.cboLibrary_TextChanged );
			this.cboLibrary.Click += new System.EventHandler( this.cboLibrary_Click );
			// 
			// deviceNameLabel
			// 
			this.deviceNameLabel.AutoSize = true;
			this.deviceNameLabel.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.deviceNameLabel.Location = new System.Drawing.Point( 5, 9 );
			this.deviceNameLabel.Name = "deviceNameLabel";
			this.deviceNameLabel.Size = new System.Drawing.Size( 72, 13 );
			this.deviceNameLabel.TabIndex = 0;
			this.deviceNameLabel.Text = "Device name:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label1.Location = new System.Drawing.Point( 341, 145 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 174, 13 );
			this.label1.TabIndex = 126;
			this.label1.Text = "Please select your tape drive:";
			this.label1.Visible = false;
			// 
			// chkEject
			// 
			this.chkEject.AutoSize = true;
			this.chkEject.Location = new System.Drawing.Point( 6, 80 );
			this.chkEject.Name = "chkEject";
			this.chkEject.Size = new System.Drawing.Size( 186, 17 );
			this.chkEject.TabIndex = 6;
			this.chkEject.Text = "Allow eject of media after backup";
			this.chkEject.UseVisualStyleBackColor = true;
			this.chkEject.CheckedChanged += new System.EventHandler( this.chkEject_CheckedChanged );
			// 
			// TapeOptionsControl
			// 
			this.Controls.Add( this.chkEject );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.btnDetect );
			this.Controls.Add( this.cboMediaPool );
			this.Controls.Add( this.mediaPoolLabel );
			this.Controls.Add( this.cboLibrary );
			this.Controls.Add( this.deviceNameLabel );
			this.Controls.Add( this.chkHardwareCompression );
			this.Enabled = false;
			this.Name = "TapeOptionsControl";
			this.Size = new System.Drawing.Size( 520, 115 );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Each attribute names a designer control and the property that the string fills, so the
		/// names must match those set in InitializeComponent.
		/// </summary>
		[TargetedLocalizedSetting( "chkHardwareCompression", "Text" )]
		private static string lsChkHardwareCompressionText = "Enable Hardware Compression - where supported by your tape drive";
		[TargetedLocalizedSetting( "btnDetect", "Text" )]
		private static string lsBtnDetectText = "Detect";
		[TargetedLocalizedSetting( "mediaPoolLabel", "Text" )]
		private static string lsMediaPoolLabelText = "Media pool:";
		[TargetedLocalizedSetting( "deviceNameLabel", "Text" )]
		private static string lsDeviceNameLabelText = "Device name:";
		[TargetedLocalizedSetting( "label1", "Text" )]
		private static string lsLabel1Text = "Please select your tape drive:";
		[TargetedLocalizedSetting( "chkEject", "Text" )]
		private static string lsChkEjectText = "Allow eject of media after backup";

        /// <summary>
        /// These two strings are the prompt text shown by the library and media pool placeholders.
        /// </summary>
        [LocalizedSetting]
        private static string lsDefaultEntryList = "<Type your entry or select from the list>";
        [LocalizedSetting]
        private static string lsDefaultEntry = "<Type your entry>";
        [LocalizedSetting]
        private static string lsAutodetectPopup = "Autodetecting your tape devices";
        /// <summary>
        /// The single {0} is filled with the message of the error that ended detection.
        /// </summary>
        [LocalizedSettingVerification( 1, new string[] { } )]
        [LocalizedSetting]
        private static string lsAutodetectFail = "Unable to detect your tape devices.\n\n{0}";
        [LocalizedSetting]
        private static string lsNoDevices = "No tape devices were found. Please ensure that you have installed your tape drive, drivers and that the Removable Storage Service is running.";
        [LocalizedSetting]
        private static string lsRSMDisabled = "The Removable Storage Manager (RSM) service is currently disabled. You must set the Startup Type of this service to Automatic to use tape drives with Windows Backup.";
        /// <summary>
        /// The single {0} is filled with the ManagementException message.
        /// </summary>
        [LocalizedSettingVerification( 1, new string[] { } )]
        [LocalizedSetting]
        private static string lsRSMNotInstalled = "The Removable Storage Manager (RSM) service is not installed. This service is available only on Windows 2000, Windows XP and Windows Server 2003.\n\nPrineRex does not currently support tape drives on other operating systems.\n\nError Message: {0} (see log for details)";
        [LocalizedSetting]
        private static string lsDetectTimeoutMessage = "PrineRex could not detect your tape drive in a reasonable amount of time.  It's possible there is a hardware error or that your RSM database is corrupt.";
        [LocalizedSetting]
        private static string lsNoTapesDetectedTitle = "No tape drives detected";
        [LocalizedSetting]
        private static string vsDevice = "The tape device cannot be blank";
        [LocalizedSetting]
        private static string vsMediaPool = "The media pool cannot be blank";
        [LocalizedSetting]
        private static string vsNoTapeDrive = "No tape drives could be detected on the selected device name, try selecting a different device name.";

		/// <summary>
		/// Read by LoadMe and by detection to choose a selection, and written only by SaveMe.
		/// </summary>
		private SingleTapeDrive setting;
		private CheckBox chkHardwareCompression;
		private CortexButton btnDetect;
		private ComboBox cboMediaPool;
		private Label mediaPoolLabel;
		private ComboBox cboLibrary;
		private Label deviceNameLabel;
        /// <summary>
        /// Used as the format for the log message when the RSM status check fails in an unexpected
        /// way.
        /// </summary>
        private const string lsUnableToDetermineTheStatusOfTheRSMServiceFormat = "Unable to determine the status of the RSM service";
		private Label label1;
        private CheckBox chkEject;
        /// <summary>
        /// The placeholder kept at index 0 of cboLibrary; it is replaced in LoadMe and after a
        /// detection that found the saved library, and renamed by typing.
        /// </summary>
        private DummyLibrary dummyLibrary;
        /// <summary>
        /// The placeholder put back into cboMediaPool whenever a placeholder library is selected.
        /// </summary>
        private DummyMediaPool dummyMediaPool;

		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Set only by a completed detection and cleared by the constructor and LoadMe; it gates
        /// detection from combo clicks.
        /// </summary>
        private bool hasAutodetected;

        /// <summary>
        /// Non-null exactly while a detection is running; StartDetect creates it and the completion
        /// handler clears it.
        /// </summary>
        private BackgroundWorker bgDetectTapeWorker;

        // Timer, popup and an empty library list of the running detection, used when it completes with an error.
        private object[] detectArguments;

        /// <summary>
        /// This is the timer interval for CancelDetect: 120000, two minutes counted in
        /// milliseconds.
        /// </summary>
        private static readonly int TAPEDRIVE_DETECT_TIMEOUT = 120000;
    }
}
