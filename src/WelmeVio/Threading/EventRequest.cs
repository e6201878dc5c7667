/*
 * Holds a delegate together with the sender object and event arguments it should be called with,
 * fixed at construction and marked serializable.
 */
using System;

namespace WelmeVio.Threading
{

	[Serializable]
	public class EventRequest
	{
		public readonly MulticastDelegate theDelegate;
		public readonly object theThis;
		public readonly EventArgs theEventArgs;

		public EventRequest(System.MulticastDelegate theDelegate, object theThis, System.EventArgs theEventArgs)
		{
			this.theDelegate = theDelegate;
			this.theThis = theThis;
			this.theEventArgs = theEventArgs;
		}
	}
}
