/*
 * Mirrors an ActivityProgressive behind a remoting proxy. Reads come from the local base copy, and
 * each write goes to the base first and is then forwarded to the wrapped object. Progress values,
 * key, description, detail, start and end all follow this pattern. A forwarding failure goes to
 * RemoteActivityWrapper.HandleRemoteException, and the local value stays set.
 */
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using System;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	[ClassSetting(ClassSectionType.NoSection)]
	public class RemoteActivityProgressive : ActivityProgressive, IRemoteActivityWrapper
	{

		#region RemoteActivityProgressive variables

		/// <summary>
		/// The object that writes are forwarded to. The serialization constructor leaves it
		/// unassigned.
		/// </summary>
		[NonSetting()]
		private ActivityProgressive wrappedActivity;

		#endregion // RemoteActivityProgressive variables

		#region RemoteActivityProgressive properties

		Activity IRemoteActivityWrapper.WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		public ActivityProgressive WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		#endregion // RemoteActivityProgressive properties

		#region RemoteActivityProgressive constructors

		/// <summary>
		/// Copies the key, description and ProgressType into the local base, so the local copy
		/// counts in the same units, and shares the wrapped guid.
		/// </summary>
		public RemoteActivityProgressive(ActivityProgressive activity)
			: base(activity.Key, activity.Description, activity.ProgressType)
		{
			wrappedActivity = activity;

			guid = activity.Guid;
		}

		public RemoteActivityProgressive(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion // RemoteActivityProgressive constructors

		#region RemoteActivityProgressive methods

		/// <summary>
		/// For example, setting 200 stores 200 locally before forwarding. If the remote set throws,
		/// reads still return 200. A failure here passes true to HandleRemoteException.
		/// </summary>
		public override double MaxProgress
		{
			get
			{
				return base.MaxProgress;
			}
			set
			{
				base.MaxProgress = value;

				try
				{
					wrappedActivity.MaxProgress = value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, true);
				}
			}
		}

		/// <summary>
		/// The same local-first write as MaxProgress. A failure here passes false, matching Detail,
		/// Start and End.
		/// </summary>
		public override double CurrentProgress
		{
			get
			{
				return base.CurrentProgress;
			}
			set
			{
				base.CurrentProgress = value;

				try
				{
					wrappedActivity.CurrentProgress = value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, false);
				}
			}
		}

		public override string Description
		{
			get
			{
				return base.Description;
			}
			set
			{
				base.Description = value;

				try
				{
					wrappedActivity.Description = value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, true);
				}
			}
		}

		public override object Detail
		{
			get
			{
				return base.Detail;
			}
			set
			{
				base.Detail = value;

				try
				{
					wrappedActivity.Detail = value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, false);
				}
			}
		}

		/// <summary>
		/// Local End runs before the remote one, so the local status survives a remote failure.
		/// </summary>
		public override void End(ActivityStatus status, DateTime endDateTime = default(DateTime))
		{
			base.End(status, endDateTime);

			try
			{
				wrappedActivity.End(status, endDateTime);
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, false);
			}
		}

		public override string Key
		{
			get
			{
				return base.Key;
			}
			set
			{
				base.Key = value;

				try
				{
					wrappedActivity.Key = value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, true);
				}
			}
		}

		/// <summary>
		/// The wrapper persists no settings of its own.
		/// </summary>
		public override void SaveSettings()
		{
		}

		public override void Start(DateTime startDateTime)
		{
			base.Start(startDateTime);

			try
			{
				wrappedActivity.Start(startDateTime);
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, false);
			}
		}

		/// <summary>
		/// The notification overrides raise through the Fire methods with false instead of calling
		/// the base handlers.
		/// </summary>
		protected override void OnActivityStatusChanged(Activity activity)
		{
			FireActivityStatusChanged(activity, false);
		}

		protected override void OnActivityProgressChanged(Activity activity)
		{
			FireActivityProgressChanged(activity, false);
		}

		protected override void OnActivityDetailChanged(Activity activity)
		{
			FireActivityDetailChanged(activity, false);
		}

		protected override void OnActivityTreeChanged(ActivityCollection parent, Activity child, bool added)
		{
			FireActivityTreeChanged(new ActivityTreeChangedEventArgs(parent, child, added), false);
		}

		#endregion // RemoteActivityProgressive methods
	}
}
