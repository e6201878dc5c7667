using System;
using System.Runtime.Serialization;

namespace WelmeVio.Runtime.Remoting.Channels.Ipc
{
	/// <summary>
	/// Thrown when we fail to connect to IvaultSvcMan.  Wraps most of the
	/// exceptions that TCPChannel throws, so that callers don't need to
	/// import System.Runtime.Remoting and walk the inner exception list to
	/// check whether the exception is a known runtime error.  Some are
	/// expected, and may be reasons we want to retry later.
	/// This exception is serializable, but it isn't expected to be transmitted
	/// over Remoting.
	/// </summary>
	[Serializable]
	public class IpcRemotingException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IpcRemotingException"/> class.
		/// </summary>
		public IpcRemotingException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WelmeVio.Runtime.Remoting.Channels.Ipc.IpcRemotingException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public IpcRemotingException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WelmeVio.Runtime.Remoting.Channels.Ipc.IpcRemotingException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
		public IpcRemotingException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WelmeVio.Runtime.Remoting.Channels.Ipc.IpcRemotingException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"></see> is zero (0).</exception>
		/// <exception cref="T:System.ArgumentNullException">The info parameter is null.</exception>
		protected IpcRemotingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
