/*
 * Decides, for any activity, whether to return it unchanged, clone it, or place it in the remote
 * wrapper that matches its type. It also holds the shared hook that every wrapper calls when a
 * forwarded call throws.
 */
using WelmeVio.Security.Cryptography;
using System;
using System.Runtime.Remoting;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	public class RemoteActivityWrapper
	{
		#region Wrapper methods

		/// <summary>
		/// Cases: a null input is returned as null. A wrapper with a live target is returned
		/// unchanged when it is local. A wrapper that is a proxy is unwrapped and its target is
		/// wrapped again. A local wrapper with no target is cloned. Any other proxy gets a new
		/// wrapper by type. Any other local object is returned unchanged.
		/// </summary>
		public static Activity Wrap(Activity activity)
		{
			if (activity == null)
			{
				return activity;
			}
			else if (activity is IRemoteActivityWrapper)
			{
				IRemoteActivityWrapper remoteWrapper = (IRemoteActivityWrapper) activity;
				if (remoteWrapper.WrappedActivity == null)
				{
					// A wrapper with a null target that is itself a proxy is not cloned. It drops
					// through to the proxy branch below and is wrapped again by type.
					if (!RemotingServices.IsTransparentProxy(activity))
					{
						return activity.Clone();
					}
				}
				else
				{
					if (RemotingServices.IsTransparentProxy(activity))
					{
						return Wrap(remoteWrapper.WrappedActivity);
					}
					else
					{
						return activity;
					}
				}
			}

			// IsTransparentProxy from System.Runtime.Remoting reports whether the object is a
			// remoting proxy rather than a local instance.
			if (RemotingServices.IsTransparentProxy(activity))
			{
				if (activity is ActivityAtomic)
				{
					return new RemoteActivityAtomic((ActivityAtomic) activity);
				}
				else if (activity is ActivityProgressive)
				{
					return new RemoteActivityProgressive((ActivityProgressive) activity);
				}
				else if (activity is SponsorableActivityCollection)
				{
					return new RemoteSponsorableActivityCollection((SponsorableActivityCollection) activity);
				}
				else if (activity is ActivityCollection)
				{
					return new RemoteActivityCollection((ActivityCollection) activity);
				}
				else
				{
					// A proxy of any other Activity subtype is rejected, and the message includes
					// its full type name.
					throw new NotSupportedException("Do not support Activity Type '" + activity.GetType().FullName + "'");
				}
			}
			else
			{
				return activity;
			}
		}

		/// <summary>
		/// The typed overloads cast the result back to their input type. A result of another type
		/// throws InvalidCastException.
		/// </summary>
		public static ActivityAtomic Wrap(ActivityAtomic activity)
		{
			return (ActivityAtomic) Wrap((Activity) activity);
		}

		public static ActivityProgressive Wrap(ActivityProgressive activity)
		{
			return (ActivityProgressive) Wrap((Activity) activity);
		}

		public static ActivityCollection Wrap(ActivityCollection activity)
		{
			return (ActivityCollection) Wrap((Activity) activity);
		}

		public static SponsorableActivityCollection Wrap(SponsorableActivityCollection activity)
		{
			return (SponsorableActivityCollection) Wrap((Activity) activity);
		}

		#endregion // Wrapper methods

		#region Exception handling methods

		/// <summary>
		/// The body is empty, so every exception routed here is absorbed, and the fail argument has
		/// no effect on the outcome.
		/// </summary>
		public static void HandleRemoteException(Exception e, bool fail)
		{
		}

		#endregion Exception handling methods
	}
}
