/*
 * Mirrors an ActivityCollection behind a remoting proxy and keeps a local child list in step with
 * the remote one. Children are created on the wrapped collection first, and the returned object is
 * passed through RemoteActivityWrapper.Wrap and then added locally. If the remote side fails, a
 * purely local child is created instead. Enumeration walks the remote and local lists together
 * through RemoteActivityEnumerator. Scalar properties follow the local-first, then-forward pattern
 * used by the other wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.Settings;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	[ClassSetting(ClassSectionType.NoSection)]
	public class RemoteActivityCollection : ActivityCollection, IRemoteActivityWrapper, IEnumerable
	{
		#region RemoteActivityCollection variables

		/// <summary>
		/// The target of every forwarded call. It is left unassigned by the serialization
		/// constructor.
		/// </summary>
		[NonSetting()]
		private ActivityCollection wrappedActivity;

		#endregion // RemoteActivityCollection variables

		#region RemoteActivityCollection properties

		Activity IRemoteActivityWrapper.WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		public ActivityCollection WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		#endregion // RemoteActivityCollection properties

		#region RemoteActivityCollection constructors

		/// <summary>
		/// Seeds the local base with the wrapped key and description and shares its guid, so reads
		/// stay local.
		/// </summary>
		public RemoteActivityCollection(ActivityCollection activity)
			: base(activity.Key, activity.Description)
		{
			wrappedActivity = activity;

			guid = activity.Guid;
		}

		public RemoteActivityCollection(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion // RemoteActivityCollection constructors

		#region RemoteActivityCollection methods

		/// <summary>
		/// The order is remote first, then local. The remote collection creates the child. Wrap
		/// turns a proxy into a RemoteActivityCollection, and AddActivity records that wrapper in
		/// the local list.
		/// </summary>
		public override ActivityCollection AddActivityCollection(string key, string description)
		{
			try
			{
				ActivityCollection unwrappedCollection = wrappedActivity.AddActivityCollection(key, description);
				// The cast returns the object AddActivity hands back. For a proxy, that is the
				// wrapper, not the raw remote object.
				return (ActivityCollection) AddActivity(RemoteActivityWrapper.Wrap(unwrappedCollection));
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				// Fallback after a remote failure: the caller still receives a usable child, but
				// it exists only in the local list.
				return base.AddActivityCollection(key, description);
			}
		}

		/// <summary>
		/// The same remote-first pattern as AddActivityCollection, applied to atomic children.
		/// </summary>
		public override ActivityAtomic AddActivityAtomic(string key, string description)
		{
			try
			{
				ActivityAtomic unwrappedActivity = wrappedActivity.AddActivityAtomic(key, description);
				return (ActivityAtomic) AddActivity(RemoteActivityWrapper.Wrap(unwrappedActivity));
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				return base.AddActivityAtomic(key, description);
			}
		}

		/// <summary>
		/// The same pattern again, with the progress type passed through to the remote call and to
		/// the local fallback.
		/// </summary>
		public override ActivityProgressive AddActivityProgressive(string key, string description, ProgressType type)
		{
			try
			{
				ActivityProgressive unwrappedProgressive = wrappedActivity.AddActivityProgressive(key, description, type);
				return (ActivityProgressive) AddActivity(RemoteActivityWrapper.Wrap(unwrappedProgressive));
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				return base.AddActivityProgressive(key, description, type);
			}
		}

		/// <summary>
		/// The local enumerator is taken before the remote call is attempted. That way it exists as
		/// the fallback even if the remote GetEnumerator throws.
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			IEnumerator fallbackEnumerator = base.GetEnumerator();

			try
			{
				return new RemoteActivityEnumerator(wrappedActivity.GetEnumerator(),
					fallbackEnumerator);
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				return fallbackEnumerator;
			}
		}

		/// <summary>
		/// The getter reads the local copy only. The setter writes locally, then forwards, and
		/// passes true on failure.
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

		/// <summary>
		/// Forwarding failures here pass false to HandleRemoteException, unlike Key and
		/// Description.
		/// </summary>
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
		/// Local End runs first, so local status is final regardless of the remote outcome.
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
		/// The wrapper persists nothing itself.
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
		/// The change notifications below skip the base handlers and raise through the Fire methods
		/// with false.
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

		#endregion // RemoteActivityCollection methods
	}
}
