/*
 * Immutable record of one event firing passed to the postman: the publisher key, plus the sender
 * and event arguments handed on to subscribers.
 */
using System;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanDelivery
	{
		public readonly PostmanPublisher Publisher;
		public readonly object Sender;
		public readonly EventArgs Args;

		public PostmanDelivery( PostmanPublisher publisher, object sender, EventArgs args )
		{
			this.Publisher = publisher;
			this.Sender = sender;
			this.Args = args;
		}
	}
}
