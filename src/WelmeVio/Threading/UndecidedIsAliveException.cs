/*
 * Exception for a thread that cannot be established as alive or dead; PostmanThread.Kill catches
 * it and aborts the thread. The thread-name constructors build the message around that name, and
 * the protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Threading
{
	[Serializable]
	public class UndecidedIsAliveException : ApplicationException
	{
		public UndecidedIsAliveException( )
			: base( ) { }
		public UndecidedIsAliveException( string threadName ) :
			this( threadName, null ) { }
		public UndecidedIsAliveException( string threadName, Exception innerException ) :
			base( string.Format( "Couldn't get thread \"{0}\" to make up it's mind if it was dead or not", threadName ), innerException ) { }
		protected UndecidedIsAliveException( SerializationInfo info, StreamingContext context ) :
			base( info, context ) { }
	}
}
