/*
 * One subscriber client of a postman. It is identified by a GUID and owns a dedicated worker
 * thread, started during construction, that holds the client's publisher list. Equality and
 * hashing use ClientId only, and Dispose disposes the worker thread. ErrorCount is lock-guarded,
 * and the postman compares it with MaxClientErrorsBeforeIgnore to stop delivering to a failing
 * client.
 */
using System;

namespace WelmeVio.Threading
{
	[Serializable]
	public class PostmanClient : IDisposable
	{
		/// <summary>
		/// The postman delivers only while ErrorCount is at most this value, so counts 0 to 3 are
		/// still served: four failures, after which the client is skipped.
		/// </summary>
		public const int MaxClientErrorsBeforeIgnore = 3;

		private object lockMe = new object( );
		public readonly Guid ClientId;
		public readonly PostmanWorkerThread WorkerThread;
		private int errorCount;
		public int ErrorCount
		{
			get
			{
				lock( this.lockMe )
				{
					return this.errorCount;
				}
			}
			set
			{
				lock( this.lockMe )
				{
					this.errorCount = value;
				}
			}
		}

		public int PublisherCount { get { return this.PublisherList.PublisherCount; } }

		public PostmanPublisherList PublisherList { get { return this.WorkerThread.PublisherList; } }

		public PostmanClient( string postmanName, Guid clientId )
		{
			this.ClientId = clientId;
			// The "N" format writes the GUID as 32 hex digits without hyphens, appended after the
			// postman name and a colon to name the thread.
			this.WorkerThread = new PostmanWorkerThread( postmanName + ":" + clientId.ToString( "N" ), this );
			this.WorkerThread.Start( );
			this.ErrorCount = 0;
		}

		public override bool Equals( object obj )
		{
			// obj is cast without a check, so a non-PostmanClient argument throws
			// InvalidCastException and null throws NullReferenceException.
			return this.ClientId.Equals( ( ( PostmanClient ) obj ).ClientId );
		}

		public override int GetHashCode( )
		{
			return this.ClientId.GetHashCode( );
		}

		public void Dispose( )
		{
			this.WorkerThread.Dispose( );
		}

		public override string ToString( )
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder( );
			sb.AppendLine( "Client:" + this.ClientId.ToString( ) );
			if ( this.PublisherList == null )
			{
				sb.AppendLine( "\tNo Publishers" );
			}
			else
			{
				sb.AppendLine( this.PublisherList.ToString( ) );
			}
			return sb.ToString( );
		}
	}
}
