/*
 * Record tying one subscriber delegate to a publisher key and to the client GUID that registered
 * it; it is fixed once built.
 */
using System;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanRecipient
	{
		public readonly PostmanPublisher Publisher;
		public readonly Guid Client;
		public readonly Delegate Subscriber;

		public PostmanRecipient( PostmanPublisher publisher,  Guid client, Delegate subscriber )
		{
			this.Publisher = publisher;
			this.Client = client;
			this.Subscriber = subscriber;
		}

	}
}
