using System;
using System.Runtime.Remoting.Lifetime;
using System.Collections;

using IDesign.Helpers;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	/// <summary>
	/// An implemenation of ISponsor that may be used by all classes to pass the
	/// sponsorship responsibility back to the host that has spawned the child.
	/// Best usage has a singleton to this class created on application startup,
	/// and children being registered by the system automatically.
	/// </summary>
	[Serializable()]
	public class SponsorshipManager 
		: Logging.LoggingBase, ISponsor, IDisposable, IEnumerable
	{
		//---------------------------------------------------------------------

		static SponsorshipManager StaticInstance;

		/// <summary>
		/// A list of the remote objects to which we are sponsorship.
		/// </summary>
		Hashtable m_LeaseList;
		
		//---------------------------------------------------------------------

		protected virtual void OnLeaseAdded(ILease lease)
		{
			EventsHelper.UnsafeFire(LeaseAdded, this, new LeaseEventArgs(lease));
		}
		public event LeaseEventHandler LeaseAdded;

		//---------------------------------------------------------------------

		public SponsorshipManager()
		{
			// The synchronized wrapper covers single calls. Adding and removing entries is also
			// done under lock(this).
			this.m_LeaseList = Hashtable.Synchronized(new Hashtable());
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Overridden inherited from MarshalByRefOjbect to create default
		/// lease behavior and send remote apps a reference to this object, not a copy of it.
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService() 
		{	
			// Returning null gives this sponsor an unlimited lifetime, so it cannot expire while
			// the leases it sponsors still depend on it.
			return null;
		}
		
		~SponsorshipManager()
		{
			// The finalizer releases all sponsorships so leases do not keep calling back into a
			// dead sponsor.
			this.UnregisterAll();
		}

		//---------------------------------------------------------------------
		#region IDisposable interface

		void System.IDisposable.Dispose()
		{
			UnregisterAll();
		}
		#endregion

		//---------------------------------------------------------------------
		#region ISponsor interface

		TimeSpan ISponsor.Renewal(ILease lease) 
		{
			// Each renewal request extends the lease by its initial time, so a registered object
			// stays alive until it is unregistered.
			return lease.InitialLeaseTime;
		}
		#endregion

		//---------------------------------------------------------------------
		#region IEnumerable interface

		public int LeaseCount
		{
			get
			{
				return this.m_LeaseList.Count;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Yields a snapshot of the leases, not the sponsored objects.
			ArrayList objList = new ArrayList();
			foreach(ILease lease in this.m_LeaseList.Values)
			{
				try
				{
					objList.Add(lease);
				}
				catch(Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}
			}

			return objList.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Meant to be attached to Application.ApplicationExit. It releases the static instance and
		/// every sponsorship, then detaches itself.
		/// </summary>
		public void OnExit(object sender, EventArgs args)
		{
			// Unregister the static instance from the lease manager
			LeaseManager.Instance.Unregister(StaticInstance);
			UnregisterAll();

			try
			{
				System.Windows.Forms.Application.ApplicationExit -= new EventHandler(OnExit);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Register an object for sponsorship.
		/// <p/>
		/// Ignores objects that don't have a lease, and objects that are already registered.
		/// <p/>
		/// If the registered object implements <see cref="IRequestSponsorship"/>, then the
		/// <see cref="IRequestSponsorship.SponsorshipRequest"/> is called with the
		/// <see cref="SponsorshipRequestEventHandler"/> delegate to register for an object
		/// may also need sponsorship.  The information is coming from the client app.
		/// </summary>
		/// <param name="obj">The <see cref="MarshalByRefObject"/> that needs
		/// to be registered for sponsorship management.</param>
		public void Register(MarshalByRefObject obj)
		{
			if (obj == null)
				return;

			// Only transparent proxies, meaning objects living in another AppDomain or process,
			// are sponsored. Local objects are ignored.
			if (!System.Runtime.Remoting.RemotingServices.IsTransparentProxy(obj))
				return;

			ILease lease = (ILease)System.Runtime.Remoting.RemotingServices.GetLifetimeService(obj);
			// Objects without an active lease are not sponsored.
			if (lease == null || lease.CurrentState != LeaseState.Active)
				return;

			if (this.m_LeaseList.ContainsKey(obj))
				return;

			// Lets the remote object ask this manager to sponsor further objects it hands out.
			// Such requests come back through Register.
			if (obj is IRequestSponsorship)
			{
				try
				{
					((IRequestSponsorship)obj).SponsorshipRequest += new SponsorshipRequestEventHandler(SponsorshipManager_SponsorshipRequest);
				}
				catch(Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}
			}

			// The object is also registered as a sponsor of its own lease, alongside this manager.
			if (obj is ISponsorMyself)
			{
				lease.Register(obj as ISponsorMyself);
			}

			// The lease gets this sponsor before the object is listed and LeaseAdded fires.
			lease.Register(this);

			lock (this) 
			{
				try 
				{
					this.m_LeaseList.Add(obj, lease);
					OnLeaseAdded(lease);

				}
				catch(Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}
			}
		}

		/// <summary>
		/// Receives a sponsorship request from a remote client on behalf of another remote object.
		/// <p/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void SponsorshipManager_SponsorshipRequest(object sender, SponsorshipRequestEventArgs args)
		{
			if (args == null)
				return;

			LogEvent(Logging.EventLevel.Infrastructure, "SponsorshipRequest: " + args.ObjectToBeSponsored.ToString());
			this.Register(args.ObjectToBeSponsored);
		}

		/// <summary>
		/// Unregister an object that was previously sponsored via <see cref="Register"/>.
		/// <p/>
		/// Ignores objects that don't have a lease, or are inactive.  Also ingores objects that haven't been <see cref="Register"/>'ed.
		/// </summary>
		/// <param name="obj"></param>
		public void Unregister(MarshalByRefObject obj)
		{
			if (obj == null)
				return;

			// An object whose lease is no longer active stays listed here. Only UnregisterAll
			// removes it regardless of lease state.
			ILease lease = (ILease)System.Runtime.Remoting.RemotingServices.GetLifetimeService(obj);
			if (lease == null || lease.CurrentState != LeaseState.Active)
				return;

			if (!System.Runtime.Remoting.RemotingServices.IsTransparentProxy(obj))
				return;

			if (!this.m_LeaseList.ContainsKey(obj))
				return;

			Unregister(obj, lease);
		}

		/// <summary>
		/// Takes the lease already known, so UnregisterAll does not query the proxy again.
		/// </summary>
		private void Unregister(MarshalByRefObject obj, ILease lease)
		{
			if (obj is IRequestSponsorship)
			{
				try
				{
					((IRequestSponsorship)obj).SponsorshipRequest -= new SponsorshipRequestEventHandler(SponsorshipManager_SponsorshipRequest);
				}
				catch(Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}

				// unregister for any objects that this remote object may have sponsored itself
				foreach (MarshalByRefObject s in ((IRequestSponsorship)obj).GetSponseesToUnregister())
				{
					Unregister(s);
				}
			}

			if (obj is ISponsorMyself)
			{
				try
				{
					if (lease != null)
					{
						lease.Unregister(obj as ISponsorMyself);
					}
				}
				catch (Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}
			}

			if (lease != null)
			{
				lease.Unregister(this);
			}

			// finally remove this object from the internal list
			lock (this) 
			{
				try 
				{
					this.m_LeaseList.Remove(obj);
				}
				catch(Exception X)
				{
					Logging.EventLog.UnsavedLog(X.ToString());
				}
			}
		}

		/// <summary>
		/// Unregister all registered objects.
		/// </summary>
		public void UnregisterAll()
		{
			lock (this)
			{
				// Entries whose unregistration threw stay in the list. The loop ends when only
				// those remain. For example, with 3 entries and 1 failure, it stops at Count 1
				// with badObjectCount 1.
				int badObjectCount = 0;

				ArrayList keys = new ArrayList();
				foreach (MarshalByRefObject sponsoredObject in this.m_LeaseList.Keys)
				{
					keys.Add(sponsoredObject);
				}

				while (m_LeaseList.Count - badObjectCount > 0)
				{
					MarshalByRefObject sponsoredObject = (MarshalByRefObject)keys[0];

					try
					{
						ILease lease = (ILease)m_LeaseList[sponsoredObject]; // don't get tranparent proxy it can hang
						// Removed from the key list before unregistering, so a failing object is
						// not tried again.
						keys.Remove(sponsoredObject);
						Unregister(sponsoredObject, lease);
					}
					catch (Exception X)
					{
						Logging.EventLog.UnsavedLog(X.ToString());
						badObjectCount++;
					}
				}
			}
		}

		//---------------------------------------------------------------------
		#region Static methods

		/// <summary>
		/// Create and maintain a singleton instance of the sponsorship manager.  Should be called once by
		/// every application domain.
		/// </summary>
		/// <returns></returns>
		public static SponsorshipManager CreateInstance()
		{
			// The first call creates the instance and registers it with LeaseManager. Later calls
			// return the same instance.
			if (StaticInstance == null)
			{
				StaticInstance = new SponsorshipManager();
				LeaseManager.Instance.Register(StaticInstance);
			}

			return StaticInstance;
		}

		/// <summary>
		/// Return the created instance.
		/// </summary>
		/// <returns></returns>
		public static SponsorshipManager GetInstance()
		{
			return StaticInstance;
		}

		//---------------------------------------------------------------------
		#region If Client Cares

		/// <summary>
		/// Register an object for sponsorship <b>if</b> the client need's it.
		/// <p/>
		/// Used by proxies, so that the code behind can be flagged as "Sponsored"
		/// irregardless of whether the real server object is in the remoting
		/// namespace, or some other custom namespace.
		/// </summary>
		/// <param name="obj"></param>
		public static void RegisterIfClientCares(MarshalByRefObject obj)
		{
			// The static helpers do nothing until CreateInstance has been called, so proxies can
			// call them unconditionally.
			if (StaticInstance == null)
				return;

			StaticInstance.Register(obj);
		}

		/// <summary>
		/// Unegister an object from sponsorship <b>if</b> the client cares.
		/// <p/>
		/// Used by proxies, so that the code behind can be flagged as "Sponsored"
		/// irregardless of whether the real server object is in the remoting
		/// namespace, or some other custom namespace.
		/// </summary>
		/// <param name="obj"></param>
		public static void UnregisterIfClientCares(MarshalByRefObject obj)
		{
			if (StaticInstance == null)
				return;

			StaticInstance.Unregister(obj);
		}

		/// <summary>
		/// Register all of the methods in a delegate for sponsorship <b>if</b> the client need's it.
		/// <p/>
		/// Used by proxies, so that the code behind can be flagged as "Sponsored"
		/// irregardless of whether the real server object is in the remoting
		/// namespace, or some other custom namespace.
		/// </summary>
		/// <param name="obj"></param>
		public static void RegisterIfClientCares(Delegate del)
		{
			// Only targets that are MarshalByRefObject are registered. Static methods have a null
			// Target and are skipped.
			foreach (Delegate dele in del.GetInvocationList())
			{
				if (dele.Target is MarshalByRefObject)
					RegisterIfClientCares(dele.Target as MarshalByRefObject);
			}
		}

		/// <summary>
		/// Unregister all of the methods in a delegate from sponsorship <b>if</b> the client cares.
		/// <p/>
		/// Used by proxies, so that the code behind can be flagged as "Sponsored"
		/// irregardless of whether the real server object is in the remoting
		/// namespace, or some other custom namespace.
		/// </summary>
		/// <param name="obj"></param>
		public static void UnregisterIfClientCares(Delegate del)
		{
			foreach (Delegate dele in del.GetInvocationList())
			{
				if (dele.Target is MarshalByRefObject)
					UnregisterIfClientCares(dele.Target as MarshalByRefObject);
			}
		}

		/// <summary>
		/// Register the supplied object for sponsorship <b>if</b> the client cares.
		/// <p/>
		/// If the object is a <see cref="MarshalByRefObject"/>, then it works like
		/// what you'd expect.  If the object is a <see cref="Delegate"/>, then all
		/// of the objects in the invocation chain will be registered.
		/// </summary>
		/// <param name="obj"></param>
		public static void RegisterIfClientCares(Object obj)
		{
			// Objects that are neither a MarshalByRefObject nor a Delegate are ignored.
			if (obj is MarshalByRefObject)
			{
				RegisterIfClientCares(obj as MarshalByRefObject);
				return;
			}

			if (obj is Delegate)
				RegisterIfClientCares(obj as Delegate);
		}

		/// <summary>
		/// Unregister the supplied object from sponsorship <b>if</b> the client cares.
		/// <p/>
		/// If the object is a <see cref="MarshalByRefObject"/>, then it works like
		/// what you'd expect.  If the object is a <see cref="Delegate"/>, then all
		/// of the objects in the invocation chain will be registered.
		/// </summary>
		/// <param name="obj"></param>
		public static void UnregisterIfClientCares(Object obj)
		{
			if (obj is MarshalByRefObject)
			{
				UnregisterIfClientCares(obj as MarshalByRefObject);
				return;
			}

			if (obj is Delegate)
				UnregisterIfClientCares(obj as Delegate);
		}
		#endregion If Client Cares

		#endregion Static methods

		//---------------------------------------------------------------------

		public override string ToString()
		{
			string output = string.Format("Lease count: {0}\n", LeaseCount);

			foreach (MarshalByRefObject sponsoredObject in m_LeaseList.Keys)
			{
				try
				{
					// Formatting a proxy can call across the network and fail. The error message
					// is written in its place.
					output += string.Format("\t{0}", sponsoredObject);
				}
				catch (Exception X)
				{
					output += string.Format("\t<XTPN: {0}>", X.Message);
				}
			}

			return output;
		}

		/// <summary>
		/// Used for debugging sponsors only.
		/// </summary>
		/// <param name="msg"></param>
		private void SponsorLog(string msg)
		{
			// Appends to "sponsor.log" in the current directory.
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter("sponsor.log", true))
			{
				sw.WriteLine("{0}: {1}", DateTimeEx.ToUniversalString(DateTimeEx.Now), msg);
			}
		}
	}
}
