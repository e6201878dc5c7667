using System;


namespace WelmeVio.Activities
{
	/// <summary>
	/// Arguments to all Activity Events.
	/// </summary>
	[Serializable]
	public class ActivityEventArgs : EventArgs
	{
		#region Instance Data
		/// <summary>
		/// The safe Activity that was passed to this EventArgs.
		/// </summary>
		[NonSerialized]
		private Activity activity;
		
		/// <summary>
		/// The unsafe Activity that was passed to this EventArgs.
		/// </summary>
		public readonly Activity UnsafeActivity;

		/// <summary>
		/// Serialized snapshot taken when the args are built, so the safe copy reflects the
		/// activity as it was then, not later.
		/// </summary>
		private byte[] activityData;
		#endregion
		
		#region Properties
		/// <summary>
		/// The safe Activity displayed in this Event Argument.
		/// </summary>
		public Activity SafeActivity
		{
			get
			{
				// Deserialized at most once, on the first read, and cached in activity.
				if (activity == null)
				{
					if (activityData == null)
					{
						// Without a snapshot the live activity is returned, so callers may get an
						// object that keeps changing.
						return (UnsafeActivity);
					}
					else
					{
						activity = (Activity)WelmeVio.Serialization.UnRemoting.UnRemoter.BinaryDeserialize(activityData);
					}
				}
				return (activity);
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs an ActivityEventArgs object that is optionally safe to display.
		/// </summary>
		/// <param name="activity">The Activity object to display.</param>
		/// <param name="createSafeActivity">True if creating a serialized activity to return the SafeActivity property.</param>
		public ActivityEventArgs(Activity activity, bool createSafeActivity)
		{
			UnsafeActivity = activity;
			if (createSafeActivity)
			{
				// Serialized at construction time; a later change to the activity is not reflected
				// in SafeActivity.
				activityData = WelmeVio.Serialization.UnRemoting.UnRemoter.BinarySerialize(activity);
			}
		}

		/// <summary>
		/// Constructs an ActivityEventArgs object.
		/// </summary>
		/// <param name="activity">The Activity object to display.</param>
		public ActivityEventArgs(Activity activity) : this(activity, false)
		{
		}
		#endregion
	}
}
