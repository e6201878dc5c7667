using System;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	/// <summary>
	/// Sent by an IRequestSponsorship object to ask SponsorshipManager to sponsor another remote
	/// object. The handler passes ObjectToBeSponsored to Register.
	/// </summary>
	[Serializable()]
	public class SponsorshipRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Initalize with a list of objects that we'd like sponsorshop for.
		/// </summary>
		/// <param name="objectToBeSponsored"></param>
		public SponsorshipRequestEventArgs(MarshalByRefObject objectToBeSponsored)
		{
			this.ObjectToBeSponsored = objectToBeSponsored;
		}

		/// <summary>
		/// The "son" object which the client would like sponsorship for.
		/// </summary>
		public readonly MarshalByRefObject ObjectToBeSponsored;
	}
}
