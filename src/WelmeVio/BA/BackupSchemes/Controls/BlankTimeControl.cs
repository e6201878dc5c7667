using System;
using WelmeVio.Windows.Forms.Components;
using Microsoft.Win32;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Placeholder time control. It holds a time but draws nothing, and always reports
	/// SingleTimeDaily.
	/// </summary>
	public class BlankTimeControl : System.Windows.Forms.UserControl, ITimeControl
	{
		private System.ComponentModel.IContainer components;

		private System.TimeSpan time;
        /// <summary>
        /// This instance is never replaced. The Schedule setter ignores its value and
        /// SetScheduleValues copies into this object, so a reference taken from the getter keeps
        /// seeing later values.
        /// </summary>
        private SchOptDailySchedule schedule = new SchOptDailySchedule();

		public BlankTimeControl(System.TimeSpan time)
		{
			InitializeComponent();

			this.Time = time;
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Properties

		public System.TimeSpan Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		public TimeModeType TimeModeType
		{
			get
			{
                return TimeModeType.SingleTimeDaily;
			}
		}

		private void OnLogicalDayChanged(bool logicalDayApplied, TimeSpan logicalDayStart)
		{
			if ( this.LogicalDayChanged != null )
			{
				this.LogicalDayChanged( this, new LogicalDayStartChangedEventArgs( logicalDayApplied, logicalDayStart ) );
			}
		}
		#endregion

		#region Events

		public event EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;

		#endregion
		/// <summary>
		/// The schedule associaed with the control at any time.
		/// </summary>
        public SchOptDailySchedule Schedule
		{
			get
			{
				return this.schedule;
			}
			set
			{
			}
		}

        /// <summary>
        /// Copies the values into the held schedule rather than keeping the caller's object. Later
        /// changes to the argument do not reach this control.
        /// </summary>
        public void SetScheduleValues(SchOptDailySchedule schedule)
		{
			this.schedule.CopySettingsFrom( schedule, true );
		}
	}
}
