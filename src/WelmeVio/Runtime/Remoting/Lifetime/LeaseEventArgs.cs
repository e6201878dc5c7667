/*
 * Event data carrying one lease, sent to LeaseAdded handlers when the sponsorship manager
 * registers an object.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	[Serializable()]
	public class LeaseEventArgs : EventArgs
	{
		private ILease lease;

		public ILease Lease
		{
			get { return lease; }
		}

		public LeaseEventArgs(ILease lease)
		{
			this.lease = lease;
		}
	}
}
