using System;
using System.Runtime.Serialization;
using IDesign.Helpers;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	/// <summary>
	/// One step of work that is shown to the user: it has a key (unique among its siblings), a
	/// description, a detail, a status and start and end times. Every change raises an event;
	/// the Internal events carry the change up to the collection holding the activity, which
	/// raises it again, so a listener on the root hears about the whole tree.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public abstract class Activity : SettingsBase, ILoggable
	{
		#region Instance Data
		/// <summary>The identity of the activity; a clone gets a new one.</summary>
		protected Guid guid = Guid.NewGuid();

		private string key;
		private string description;
		private object detail;
		private ActivityStatus status = ActivityStatus.NotStarted;
		private DateTime startDateTime = DateTime.MinValue;
		private DateTime endDateTime = DateTime.MinValue;
		private DateTime createDateTime = DateTimeEx.Now;
		private string jobKey;
		#endregion

		#region Constructors
		protected Activity(string key, string description)
		{
			this.key = key;
			this.description = description;
		}

		protected Activity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion

		#region Properties
		public Guid Guid
		{
			get { return guid; }
		}

		public virtual string Key
		{
			get { return key; }
			set { key = value; }
		}

		/// <summary>The key of the job the activity runs for; the BA sets it from the activity's execution key.</summary>
		public string JobKey
		{
			get { return jobKey; }
			set { jobKey = value; }
		}

		public virtual string Description
		{
			get { return description; }
			set
			{
				description = value;
				OnActivityDetailChanged(this);
			}
		}

		/// <summary>What the activity is doing right now, for display.</summary>
		public virtual object Detail
		{
			get { return detail; }
			set
			{
				detail = value;
				OnActivityDetailChanged(this);
			}
		}

		public virtual ActivityStatus Status
		{
			get { return status; }
		}

		/// <summary>When the activity was made.</summary>
		public DateTime CreateDateTime
		{
			get { return createDateTime; }
		}

		/// <summary>DateTime.MinValue until the activity starts.</summary>
		public DateTime StartDateTime
		{
			get { return startDateTime; }
		}

		/// <summary>DateTime.MinValue until the activity ends.</summary>
		public DateTime EndDateTime
		{
			get { return endDateTime; }
		}

		/// <summary>True once End has been called.</summary>
		public bool HasEnded
		{
			get { return endDateTime != DateTime.MinValue; }
		}

		public virtual bool HasSubActivities
		{
			get { return false; }
		}

		public virtual int NumSubActivities
		{
			get { return 0; }
		}

		public ActivitiesLC LogCategory
		{
			get { return new ActivitiesLC(); }
		}

		ILogCategory ILoggable.LogCategory
		{
			get { return LogCategory; }
		}
		#endregion

		#region Start and End
		public void Start()
		{
			Start(DateTimeEx.Now);
		}

		public virtual void Start(DateTime startDateTime)
		{
			this.startDateTime = startDateTime;
			this.endDateTime = DateTime.MinValue;
			status = ActivityStatus.Executing;
			OnActivityStatusChanged(this);
		}

		/// <summary>Ends the activity with the given status, at the given time or now.</summary>
		public virtual void End(ActivityStatus status, DateTime endDateTime = default(DateTime))
		{
			this.endDateTime = endDateTime == default(DateTime) ? DateTimeEx.Now : endDateTime;
			this.status = status;
			OnActivityStatusChanged(this);
		}

		/// <summary>A step that is not done this time: started and ended at once as skipped.</summary>
		public void Skip()
		{
			Start();
			End(ActivityStatus.Skipped);
		}
		#endregion

		#region Clone
		/// <summary>A copy with a new identity and none of the original's listeners.</summary>
		public virtual Activity Clone()
		{
			Activity activity = (Activity)MemberwiseClone();
			activity.guid = Guid.NewGuid();
			activity.activityStatusChanged = null;
			activity.activityProgressChanged = null;
			activity.activityDetailChanged = null;
			activity.activityTreeChanged = null;
			activity.InternalActivityStatusChanged = null;
			activity.InternalActivityProgressChanged = null;
			activity.InternalActivityDetailChanged = null;
			activity.InternalActivityTreeChanged = null;
			return activity;
		}
		#endregion

		#region Events
		[NonSerialized]
		private ActivityChangedEventHandler activityStatusChanged;
		[NonSerialized]
		private ActivityChangedEventHandler activityProgressChanged;
		[NonSerialized]
		private ActivityChangedEventHandler activityDetailChanged;
		[NonSerialized]
		private ActivityTreeChangedEventHandler activityTreeChanged;

		public virtual event ActivityChangedEventHandler ActivityStatusChanged
		{
			add { activityStatusChanged += value; }
			remove { activityStatusChanged -= value; }
		}

		public virtual event ActivityChangedEventHandler ActivityProgressChanged
		{
			add { activityProgressChanged += value; }
			remove { activityProgressChanged -= value; }
		}

		public virtual event ActivityChangedEventHandler ActivityDetailChanged
		{
			add { activityDetailChanged += value; }
			remove { activityDetailChanged -= value; }
		}

		public virtual event ActivityTreeChangedEventHandler ActivityTreeChanged
		{
			add { activityTreeChanged += value; }
			remove { activityTreeChanged -= value; }
		}

		/// <summary>The events the collection holding this activity listens to.</summary>
		[field: NonSerialized]
		internal event ActivityChangedEventHandler InternalActivityStatusChanged;
		[field: NonSerialized]
		internal event ActivityChangedEventHandler InternalActivityProgressChanged;
		[field: NonSerialized]
		internal event ActivityChangedEventHandler InternalActivityDetailChanged;
		[field: NonSerialized]
		internal event ActivityTreeChangedEventHandler InternalActivityTreeChanged;

		protected virtual void OnActivityStatusChanged(Activity activity)
		{
			FireActivityStatusChanged(activity, true);
		}

		protected virtual void OnActivityProgressChanged(Activity activity)
		{
			FireActivityProgressChanged(activity, true);
		}

		protected virtual void OnActivityDetailChanged(Activity activity)
		{
			FireActivityDetailChanged(activity, true);
		}

		protected virtual void OnActivityTreeChanged(ActivityCollection parent, Activity child, bool added)
		{
			FireActivityTreeChanged(new ActivityTreeChangedEventArgs(parent, child, added), true);
		}

		/// <summary>
		/// Raises ActivityStatusChanged and, when toParent is set, the internal event the holding
		/// collection listens to.
		/// </summary>
		protected void FireActivityStatusChanged(Activity activity, bool toParent)
		{
			FireActivityStatusChanged(new ActivityEventArgs(activity), toParent);
		}

		protected void FireActivityStatusChanged(ActivityEventArgs args, bool toParent)
		{
			Fire(activityStatusChanged, args, LogCategory.ErrorOnActivityChanged);
			if (toParent)
				Fire(InternalActivityStatusChanged, args, LogCategory.ErrorOnActivityChanged);
		}

		protected void FireActivityProgressChanged(Activity activity, bool toParent)
		{
			FireActivityProgressChanged(new ActivityEventArgs(activity), toParent);
		}

		protected void FireActivityProgressChanged(ActivityEventArgs args, bool toParent)
		{
			Fire(activityProgressChanged, args, LogCategory.ErrorOnActivityChanged);
			if (toParent)
				Fire(InternalActivityProgressChanged, args, LogCategory.ErrorOnActivityChanged);
		}

		protected void FireActivityDetailChanged(Activity activity, bool toParent)
		{
			FireActivityDetailChanged(new ActivityEventArgs(activity), toParent);
		}

		protected void FireActivityDetailChanged(ActivityEventArgs args, bool toParent)
		{
			Fire(activityDetailChanged, args, LogCategory.ErrorOnActivityChanged);
			if (toParent)
				Fire(InternalActivityDetailChanged, args, LogCategory.ErrorOnActivityChanged);
		}

		protected void FireActivityTreeChanged(ActivityTreeChangedEventArgs args, bool toParent)
		{
			Fire(activityTreeChanged, args, LogCategory.ErrorOnActivityTreeChanged);
			if (toParent)
				Fire(InternalActivityTreeChanged, args, LogCategory.ErrorOnActivityTreeChanged);
		}

		/// <summary>Every listener is called; one that throws is logged and the others still run.</summary>
		private void Fire(Delegate listeners, EventArgs args, string errorNumber)
		{
			foreach (InvokedDelegateException failure in EventsHelper.UnsafeFire(listeners, this, args))
				LogUnhandledException(errorNumber, failure.Exception);
		}
		#endregion

		#region Logging
		protected void LogEvent(EventLevel level, string title)
		{
			EventLog.LogEvent(this, level, title);
		}

		protected void LogUnhandledException(string errorNumber, Exception exception)
		{
			EventLog.LogUnhandledException(this, errorNumber, exception);
		}
		#endregion

		public override string ToString()
		{
			return String.Format("{0} ({1})", description, status);
		}
	}
}
