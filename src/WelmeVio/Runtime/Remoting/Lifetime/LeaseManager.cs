using System;
using System.Collections.Generic;
using System.Timers;

using System.Runtime.Remoting.Lifetime;

using WelmeVio.Collections;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	/// <summary>
	/// LeaseManager is a custom sponsor that will renew your lease, if it needs renewal.
	/// You can have all your CAO remoting objects inherit MarshalByRefObject.
	/// Then you can register your objects with LeaseManager:
	/// LeaseManager.Instance.Register(obj);
	/// Never have the remote clients specify a sponsor.
	/// </summary>
	[Serializable()]
	public class LeaseManager
	{
		private static LeaseManager instance;

		/// <summary>
		/// A null value means the lease has not been fetched yet. The next CheckLeases pass fills
		/// it in.
		/// </summary>
		private SynchronizedDictionary<MarshalByRefObject, ILease> leases;

		private Timer timer;

		/// <summary>
		/// The singleton instance of this class.
		/// </summary>
		public static LeaseManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LeaseManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// Not used.
		/// </summary>
		protected LeaseManager()
		{
			leases = new SynchronizedDictionary<MarshalByRefObject, ILease>(new Dictionary<MarshalByRefObject, ILease>());
			// 15 * 1000 ms gives a 15 s poll. System.Timers.Timer raises Elapsed on pool threads,
			// so CheckLeases can run alongside Register and Unregister, hence the locks.
			timer = new Timer(15 * 1000);
			timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}

		/// <summary>
		/// Called by the system timer to check leases.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckLeases();
		}

		#region Register / Unregister of CAOs

		/// <summary>
		/// Register an object.
		/// <p/>
		/// Ignores duplicate registrations.
		/// </summary>
		/// <param name="obj"></param>
		public void Register(MarshalByRefObject obj)
		{
			if (obj == null)
				return;

			lock (leases.SyncRoot)
			{
				// The timer starts with the first registration. Unregister stops it when the last one
				// is removed.
				if (!timer.Enabled)
				{
					timer.AutoReset = true;
					timer.Start();
				}

				if (leases.ContainsKey(obj))
					return;
				leases.Add(obj, null);
			}
		}

		/// <summary>
		/// Register a delegate.
		/// <p/>
		/// All delegates in the invocation list must reference a CAO, and are registered.
		/// Ignores duplicate registrations.
		/// </summary>
		/// <param name="obj"></param>
		public void Register(Delegate del)
		{
			if (del == null)
				return;

			foreach (Delegate dele in del.GetInvocationList())
			{
				if (dele.Target is MarshalByRefObject)
					Register(dele.Target as MarshalByRefObject);
			}
		}

		/// <summary>
		/// Unregister a CAO.
		/// <p/>
		/// Ignores CAOs that aren't registered.
		/// </summary>
		/// <param name="obj"></param>
		public void Unregister(MarshalByRefObject obj)
		{
			if (obj == null)
				return;

			bool noMoreLeases = false;

			lock (leases.SyncRoot)
			{
				if (!leases.ContainsKey(obj))
					return;
				leases.Remove(obj);
				// The count is read and the timer is stopped inside the lock.
				noMoreLeases = (leases.Count == 0);

				if (noMoreLeases)
					timer.Stop();
			}
		}

		/// <summary>
		/// Unregister all CAOs invoked via a delegate.
		/// </summary>
		/// <param name="obj"></param>
		public void Unregister(Delegate del)
		{
			if (del == null)
				return;

			foreach (Delegate dele in del.GetInvocationList())
			{
				if (dele.Target is MarshalByRefObject)
					Unregister(dele.Target as MarshalByRefObject);
			}
		}

		/// <summary>
		/// Unregister all CAOs.
		/// </summary>
		public void UnregisterAll()
		{
			lock (leases.SyncRoot)
			{
				leases.Clear();
				timer.Stop();
			}
		}

		#endregion Register / Unregister of CAOs

		/// <summary>
		/// Renew leases that need to be renewed.
		/// </summary>
		public void CheckLeases()
		{
			Dictionary<MarshalByRefObject,ILease> copy = null;

			lock (leases.SyncRoot)
			{
				// Works on a snapshot so lease calls, which may cross the network, run without
				// holding the lock.
				copy = new Dictionary<MarshalByRefObject, ILease>(leases);
			}

			foreach (KeyValuePair<MarshalByRefObject, ILease> kvp in copy)
			{
				try
				{
					// The first tick after registration only fetches the lease. Renewal checks
					// start on the following tick, about 15 s later.
					if (kvp.Value == null)
					{
						ILease lease = kvp.Key.GetLifetimeService() as ILease;
						if (lease != null)
						{
							lock (leases.SyncRoot)
							{
								if (leases.ContainsKey(kvp.Key))
									leases[kvp.Key] = lease;
							}
						}
					}
					else
					{
						// Renews once remaining time drops below RenewOnCallTime. For example,
						// with InitialLeaseTime 5 min and RenewOnCallTime 2 min, a lease at 1:50
						// is renewed to 5 min. RenewOnCallTime must exceed the 15 s poll or the
						// lease can lapse between ticks.
						if (kvp.Value.CurrentLeaseTime < kvp.Value.RenewOnCallTime)
						{
							kvp.Value.Renew(kvp.Value.InitialLeaseTime);
						}
					}
				}
				catch (Exception X)
				{
					// A failing object is logged and the remaining leases are still checked.
					Logging.EventLog.AlternateLog("LeaseManager", X.ToString());
				}
			}
		}
	}
}
