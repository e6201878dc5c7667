/*
 * Maps each publisher key to the list of subscriber delegates registered for it. The table is a
 * synchronized Hashtable, and a separate lock guards the read-modify-write sequences. The indexer
 * returns a copy of the delegates, or null when the publisher has none, and Add and Remove both
 * use it. A publisher whose last subscriber is removed leaves the table, so PublisherCount counts
 * only publishers that still have subscribers.
 */
using System;
using System.Collections;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanPublisherList
	{
		private Hashtable tableSubscribersByPublisher;

		public int PublisherCount { get { return this.tableSubscribersByPublisher.Count; } }

		private object lockMe = new object( );

		public PostmanPublisherList( )
			: base( )
		{
			this.tableSubscribersByPublisher = Hashtable.Synchronized( new Hashtable( ) );
		}

		public Delegate[ ] this[ PostmanPublisher publisher ]
		{
			get
			{
				lock( lockMe )
				{
					ArrayList subscribers = ( ArrayList ) tableSubscribersByPublisher[ publisher ];
					if ( subscribers == null )
						return null;
					// A copy is returned so callers can iterate it while other threads add or
					// remove subscribers.
					return ( Delegate[ ] ) subscribers.ToArray( typeof( Delegate ) );
				}
			}
		}

		public void Add( PostmanPublisher publisher, Delegate subscriber )
		{
			lock( lockMe )
			{
				// The indexer takes lockMe again on the same thread, which Monitor locks allow.
				Delegate[ ] subscribers = this[ publisher ];
				if ( subscribers == null )
				{
					this.tableSubscribersByPublisher.Add( publisher, new ArrayList( new Delegate[ ] { subscriber } ) );
				}
				else
				{
					// Delegate equality (same target and method) keeps the same subscriber from
					// being registered twice for a publisher.
					if ( !new ArrayList( subscribers ).Contains( subscriber ) )
					{
						( ( ArrayList ) this.tableSubscribersByPublisher[ publisher ] ).Add( subscriber );
					}
				}
			}
		}

		public void Remove( PostmanPublisher publisher, Delegate subscriber )
		{
			lock( lockMe )
			{
				Delegate[ ] subscribers = this[ publisher ];
				if ( subscribers != null )
				{
					// The entry is removed and then re-added from a filtered copy. If the
					// subscriber was absent, the same delegates go back; if it was the only one,
					// the publisher stays out.
					this.tableSubscribersByPublisher.Remove( publisher );
					ArrayList newList = new ArrayList( subscribers );
					if ( newList.Contains( subscriber ) )
					{
						newList.Remove( subscriber );
					}
					if ( newList.Count > 0 )
					{
						this.tableSubscribersByPublisher.Add( publisher, newList );
					}
				}
			}
		}

		public override string ToString( )
		{
			// The keys are copied first, then each publisher is written as "Type//Event:" plus its
			// subscriber count, with no separator between publishers.
			ArrayList publishers = new ArrayList( this.tableSubscribersByPublisher.Keys );
			System.Text.StringBuilder sb = new System.Text.StringBuilder( );
			if ( publishers == null || publishers.Count == 0 )
			{
				sb.AppendLine( "No Publishers" );
			}
			else
			{
				foreach ( PostmanPublisher publisher in publishers )
				{
					sb.Append( publisher.ToString( ) + ":" );
					ArrayList subscribers = ( ArrayList ) this.tableSubscribersByPublisher[ publisher ];
					if ( subscribers == null || subscribers.Count == 0 )
						sb.Append( "NONE" );
					else
						sb.Append( subscribers.Count );
				}
			}
			return sb.ToString( );
		}
	}
}
