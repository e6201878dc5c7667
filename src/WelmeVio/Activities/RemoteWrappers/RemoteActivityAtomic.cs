/*
 * Mirrors an ActivityAtomic that may sit behind a remoting proxy. Reads come from a local copy
 * held by the base class. Each write is applied locally first and then forwarded to the wrapped
 * object, so a failed forward still leaves the local value in place. Failures go to
 * RemoteActivityWrapper.HandleRemoteException. RemoteActivityWrapper.Wrap builds these wrappers
 * for proxied atomic activities.
 */
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using System;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	[ClassSetting(ClassSectionType.NoSection)]
	public class RemoteActivityAtomic : ActivityAtomic, IRemoteActivityWrapper
	{

		#region RemoteActivityAtomic variables

		/// <summary>
		/// The object that writes are forwarded to. The serialization constructor does not assign
		/// it, and Wrap clones any non-proxy wrapper that has a null here.
		/// </summary>
		[NonSetting()]
		private ActivityAtomic wrappedActivity;

		#endregion // RemoteActivityAtomic variables

		#region RemoteActivityAtomic properties

		Activity IRemoteActivityWrapper.WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		public ActivityAtomic WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		#endregion // RemoteActivityAtomic properties

		#region RemoteActivityAtomic constructors

		/// <summary>
		/// Copies the key and description into the local base, so every getter can answer without a
		/// remote call. The guid is also copied, so the wrapper and the wrapped object share one
		/// identity.
		/// </summary>
		public RemoteActivityAtomic(ActivityAtomic activity)
			: base(activity.Key, activity.Description)
		{
			wrappedActivity = activity;

			guid = activity.Guid;
		}

		public RemoteActivityAtomic(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion // RemoteActivityAtomic constructors

		#region RemoteActivityAtomic methods

		/// <summary>
		/// The getter reads only the local copy. The setter passes true to HandleRemoteException,
		/// as Key does, while Detail, Start and End pass false.
		/// </summary>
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
		/// The base is updated first, so the local status and end time stay in place even if the
		/// remote End throws. A default endDateTime reaches both sides unchanged.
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
		/// These four overrides do not call the base handlers. Each one raises its change through
		/// the matching Fire method with false as the flag.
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

		#endregion // RemoteActivityAtomic methods
	}
}
