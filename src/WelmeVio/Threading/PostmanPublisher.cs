/*
 * Key for one named event on one object, used to look up subscriber lists and clients.
 */
using System;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanPublisher
	{
		public readonly object PublishingObject;
		public readonly string EventName;

		public PostmanPublisher( object publishingObject, string eventName )
		{
			this.PublishingObject = publishingObject;
			this.EventName = eventName;
		}

		public override int GetHashCode( )
		{
			// The hash is that of a string made from the object's hash code, "**" and the event
			// name.
			return ( this.PublishingObject.GetHashCode( ).ToString( ) + "**" + this.EventName ).GetHashCode( );
		}

		public override bool Equals( object obj )
		{
			// Equality compares only these hash codes, so two publishers whose combined strings
			// hash alike count as equal.
			return obj is PostmanPublisher && this.GetHashCode( ) == obj.GetHashCode( );
		}

		public override string ToString( )
		{
			// The extra "/" makes the output read like "Timer//Elapsed".
			return string.Format( "{0}/{1}", this.PublishingObject.GetType( ).Name, "/" + this.EventName );
		}
	}
}
