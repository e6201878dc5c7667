/*
 * Mirrors a SponsorableActivityCollection behind a remoting proxy. Children are created remotely,
 * wrapped, and then recorded in a local list, with a purely local child created if the remote side
 * fails. Enumeration pairs the remote and local lists through RemoteActivityEnumerator. The
 * SponsorshipRequest event is forwarded only to the wrapped object. Key, description, detail,
 * start and end are written locally and then forwarded. Forwarding failures go to
 * RemoteActivityWrapper.HandleRemoteException.
 */
using WelmeVio.Runtime.Remoting.Lifetime;
using WelmeVio.Settings;
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	[ClassSetting(ClassSectionType.NoSection)]
	public class RemoteSponsorableActivityCollection : SponsorableActivityCollection, IRemoteActivityWrapper, IEnumerable
	{
		#region RemoteSponsorableActivityCollection variables

		/// <summary>
		/// The target of forwarded calls and event subscriptions. It is not assigned by the
		/// serialization constructor.
		/// </summary>
		[NonSetting()]
		private SponsorableActivityCollection wrappedActivity;

		#endregion // RemoteSponsorableActivityCollection variables

		#region RemoteSponsorableActivityCollection properties

		Activity IRemoteActivityWrapper.WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		public SponsorableActivityCollection WrappedActivity
		{
			get
			{
				return wrappedActivity;
			}
		}

		#endregion // RemoteSponsorableActivityCollection properties

		#region RemoteSponsorableActivityCollection constructors

		/// <summary>
		/// Seeds the base with the wrapped key and description, so getters stay local, and copies
		/// the guid so both share identity.
		/// </summary>
		public RemoteSponsorableActivityCollection(SponsorableActivityCollection activity)
			: base(activity.Key, activity.Description)
		{
			wrappedActivity = activity;

			guid = activity.Guid;
		}

		public RemoteSponsorableActivityCollection(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion // RemoteSponsorableActivityCollection constructors

		#region RemoteSponsorableActivityCollection events

		/// <summary>
		/// Subscriptions go only to the wrapped object, and the local base never receives the
		/// handler. If the remote subscribe throws, the handler ends up attached nowhere.
		/// </summary>
		public override event SponsorshipRequestEventHandler SponsorshipRequest
		{
			add
			{
				try
				{
					wrappedActivity.SponsorshipRequest += value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, false);
				}
			}
			remove
			{
				try
				{
					wrappedActivity.SponsorshipRequest -= value;
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, false);
				}
			}
		}

		#endregion // RemoteSponsorableActivityCollection events

		#region RemoteSponsorableActivityCollection methods

		/// <summary>
		/// The child is created on the remote collection first. Wrap then turns the proxy into a
		/// wrapper, and AddActivity stores that wrapper locally and returns it for the cast.
		/// </summary>
		public override ActivityCollection AddActivityCollection(string key, string description)
		{
			try
			{
				ActivityCollection unwrappedCollection = wrappedActivity.AddActivityCollection(key, description);
				return (ActivityCollection) AddActivity(RemoteActivityWrapper.Wrap(unwrappedCollection));
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				// After a remote failure, the caller gets a child that lives only in the local
				// list.
				return base.AddActivityCollection(key, description);
			}
		}

		/// <summary>
		/// The same remote-first pattern, applied to atomic children.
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
		/// The same pattern, with the progress type passed to both the remote call and the local
		/// fallback.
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

		public override IEnumerator GetEnumerator()
		{
			// Obtained before the remote call, so it is ready as the fallback when
			// wrappedActivity.GetEnumerator throws.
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
		/// The getter reads the local copy. The setter writes locally, then forwards, and passes
		/// true on failure, as Key does.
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
		/// A forwarding failure here passes false to HandleRemoteException.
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
		/// The base is ended first, so the local status holds even when the remote End throws.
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

		#endregion // RemoteSponsorableActivityCollection methods
	}
}
