/*
 * Wraps a MarshalByRefObject and implements ILease by forwarding every member to that object's
 * lifetime lease, which the Lease property looks up on first use and caches. When the object has
 * no lease, reads return TimeSpan.Zero or LeaseState.Null, and the setters, Register and
 * Unregister do nothing, so callers need no null checks. ToString gives a one-line summary of the
 * lease's state and times.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Runtime.Remoting;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	[Serializable()]
	public class LeaseEx : ILease
	{
		/// <summary>
		/// Object whose lifetime service supplies the lease; assigned only in the constructor.
		/// </summary>
		private MarshalByRefObject obj;

		public MarshalByRefObject Object
		{
			get { return obj; }
		}

		public ILease Lease
		{
			get
			{
				// A null result is not cached, so later accesses call GetLifetimeService again
				// until a lease is returned.
				if (lease == null)
				{
					lease = obj.GetLifetimeService() as ILease;
				}
				return lease;
			}
		}

		public LeaseEx(MarshalByRefObject obj)
		{
			this.obj = obj;
		}

		public override string ToString()
		{
			if (Lease == null)
			{
				return string.Format("<No lease for {0}>", obj);
			}

			StringBuilder sb = new StringBuilder();
			string text = obj.ToString();
			// Shows at most 20 characters of the object's text: a 35-character string keeps its
			// first 20, and a 5-character one stays whole.
			sb.AppendFormat("Lease for: {0}", text.Substring(0, Math.Min(20, text.Length)));
			sb.AppendFormat("\tCurrentState: {0}", Lease.CurrentState);
			sb.AppendFormat("\tCurrentState: {0}", Lease.CurrentState);
			sb.AppendFormat("\tCurrentLeaseTime: {0}", Lease.CurrentLeaseTime);
			sb.AppendFormat("\tInitialLeaseTime: {0}", Lease.InitialLeaseTime);
			sb.AppendFormat("\tRenewOnCallTime: {0}", Lease.RenewOnCallTime);
			sb.AppendFormat("\tSponsorshipTimeout: {0}", Lease.SponsorshipTimeout);
			return sb.ToString();
		}

		#region ILease Members
 
		public TimeSpan CurrentLeaseTime
		{
			get
			{
				if (Lease != null)
				{
					return Lease.CurrentLeaseTime;
				}
				return TimeSpan.Zero;
			}
		}

		public LeaseState CurrentState
		{
			get
			{
				if (Lease != null)
				{
					return Lease.CurrentState;
				}
				return LeaseState.Null;
			}
		}

		public TimeSpan InitialLeaseTime
		{
			get
			{
				if (Lease != null)
				{
					return Lease.InitialLeaseTime;
				}
				return TimeSpan.Zero;
			}
			set
			{
				if (Lease != null)
				{
					Lease.InitialLeaseTime = value;
				}
			}
		}

		public void Register(ISponsor obj)
		{
			if (Lease != null)
			{
				Lease.Register(obj);
			}
		}

		public void Register(ISponsor obj, TimeSpan renewalTime)
		{
			if (Lease != null)
			{
				Lease.Register(obj, renewalTime);
			}
		}

		/// <summary>
		/// Returns the lease's new remaining time, or TimeSpan.Zero when no lease exists.
		/// </summary>
		public TimeSpan Renew(TimeSpan renewalTime)
		{
			if (Lease != null)
			{
				return Lease.Renew(renewalTime);
			}
			return TimeSpan.Zero;
		}

		public TimeSpan RenewOnCallTime
		{
			get
			{
				if (Lease != null)
				{
					return Lease.RenewOnCallTime;
				}
				return TimeSpan.Zero;
			}
			set
			{
				if (Lease != null)
				{
					Lease.RenewOnCallTime = value;
				}
			}
		}

		public TimeSpan SponsorshipTimeout
		{
			get
			{
				if (Lease != null)
				{
					return Lease.SponsorshipTimeout;
				}
				return TimeSpan.Zero;
			}
			set
			{
				if (Lease != null)
				{
					Lease.SponsorshipTimeout = value;
				}
			}
		}

		public void Unregister(ISponsor obj)
		{
			if (Lease != null)
			{
				Lease.Unregister(obj);
			}
		}

		#endregion

		/// <summary>
		/// Cache for the Lease getter; other members read it only through Lease.
		/// </summary>
		private ILease lease;
	}
}
