/*
 * Dispatcher thread that queues event deliveries and fans each one out to the worker threads of
 * the clients subscribed to that publisher. Registration uses a PostmanClientList to create or
 * find the client for a GUID, then has that client's worker record the subscriber; deregistration
 * undoes both steps. Clients that have failed more than MaxClientErrorsBeforeIgnore times are
 * skipped. Kill can pump UI messages while the queue drains, and Cleanup kills each client worker
 * before the base cleanup runs.
 */
using System;
using WelmeVio.Logging;
using System.Windows.Forms;
using System.Threading;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanThread : BaseWorkerThread
	{
		private PostmanClientList clientList;

		protected override bool FinishAllRequestsBeforeEnd { get { return false; } }

		public TimeSpan InactivityBeforeKillTimeout = TimeSpan.MaxValue;

		private DateTime lastFired = DateTime.MinValue;

		public PostmanThread( string name )
			: base( "Postman for '" + name + "'" )
		{
			this.clientList = new PostmanClientList( name );
		}

		/// <summary>
		/// The old postman's client list is shared, not copied, so existing subscriptions carry
		/// over; it replaces the list made by the chained constructor.
		/// </summary>
		internal PostmanThread( PostmanThread oldPostman )
			: this( oldPostman.Name )
		{
			this.clientList = oldPostman.clientList;
		}

		public void Deliver( PostmanDelivery delivery )
		{
			// A delivery missing its publisher, publishing object or event name is dropped
			// silently, before it is queued.
			if ( delivery == null || delivery.Publisher == null || delivery.Publisher.PublishingObject == null || string.IsNullOrEmpty( delivery.Publisher.EventName ) )
				return;

			// ProcessRequest below receives each queued request as an object and casts it back to
			// PostmanDelivery.
			this.Request( delivery );
		}

		public void RegisterRecipient( PostmanPublisher publisher, Guid clientId, Delegate subscriber )
		{
			// The empty GUID is rejected, so every client can be told apart by its id.
			if ( clientId == Guid.Empty )
				throw new NotImplementedException( "Postman doesn't support unidentified clients at this time" );

			PostmanClient client = this.clientList.Add( publisher, clientId );
			// When no client or worker is available, the registration is only logged and not
			// recorded.
			if ( client == null || client.WorkerThread == null )
			{
				LogEvent( EventLevel.Infrastructure, "client or worker not found during deregister" );
				return;
			}
			client.WorkerThread.RegisterRecipient( publisher, subscriber );
			LogPostmanStatus( );
		}

		public void DeregisterRecipient( PostmanPublisher publisher, Guid clientId, Delegate subscriber )
		{
			if ( clientId == Guid.Empty )
				throw new NotImplementedException( "Postman doesn't support unidentified clients at this time" );

			PostmanClient client = this.clientList[ clientId ];
			if ( client == null )
			{
				LogEvent( EventLevel.Infrastructure, "client not found during deregister" );
				return;
			}
			if ( client.WorkerThread != null )
			{
				client.WorkerThread.DeregisterRecipient( publisher, subscriber );
			}
			// The client entry for this publisher is removed only after its worker has dropped the
			// subscriber.
			this.clientList.Remove( publisher, clientId );
			LogPostmanStatus( );

		}

		private void LogPostmanStatus( )
		{
			// The full status from ToString is logged after each registration change.
			LogEvent( EventLevel.Infrastructure, ToString( ) );
		}

		public override void Kill( )
		{
			try
			{
				// If TriggerDeath returns false, Kill returns here, but the finally block still
				// runs WaitAndDie.
				if ( !TriggerDeath( ) )
					return;

				if ( Application.MessageLoop )
				{ // only process events if we have the UI message pump avail
					// The calling thread keeps processing its messages, polling every 50 ms, until
					// the queue is empty.
					while ( !QueueEmpty )
					{
						Application.DoEvents( );
						Thread.Sleep( 50 );
					}
				}
			}
			catch ( UndecidedIsAliveException )
			{
				// When the thread's liveness cannot be decided, it is aborted, and the finally
				// block then waits for it to end.
				Abort( );
			}
			finally
			{
				WaitAndDie( );
			}
		}

		protected override void ProcessRequest( object request )
		{
			PostmanDelivery delivery = request as PostmanDelivery;
			if ( delivery == null )
				return;

			// The disposed check runs only for real deliveries; other request objects return
			// before it.
			this.ExceptionIfDisposed( );

			{
				PostmanClient[] clients = this.clientList[ delivery.Publisher ];
				if ( clients == null )
					return;

				foreach ( PostmanClient client in clients )
				{
					// Clients over the error limit are skipped here but stay registered.
					if ( client.ErrorCount <= PostmanClient.MaxClientErrorsBeforeIgnore )
					{
						try
						{
							client.WorkerThread.Deliver( delivery );
						}
						catch ( Exception problem )
						{
							// A failure is logged and counted against that client only; the
							// remaining clients still receive the delivery.
							EventLog.UnsavedLog( problem.ToString( ) );
							client.ErrorCount++;
						}
					}
				}
			}
		}

		protected override void Cleanup( )
		{
			try
			{
				// If one client's Kill throws, the remaining clients are not killed, but the
				// finally block still runs the base cleanup.
				foreach ( PostmanClient client in this.clientList )
				{
					client.WorkerThread.Kill( );
				}
			}
			finally
			{
				base.Cleanup( );
			}
		}

		public override string ToString( )
		{
			// The base ToString is used when the client list is null.
			return this.Name + ":" + ( this.clientList == null ? base.ToString( ) : this.clientList.ToString( ) );
		}
	}
}
