using System;
using System.Runtime.Serialization;

namespace WelmeVio.DB
{
	/// <summary>
	/// Custom exception thrown when restoring a database while other sessions are connected to the DB and
	/// killConnectedUsers == false. This is used to simplify the error handling in code higher up.
	/// </summary>
	[Serializable]
	public class UserActiveForRestoreException : ApplicationException
	{
		/// <summary>
		/// The standard exception constructors, including the protected serialization one, let it
		/// cross serialization boundaries.
		/// </summary>
		public UserActiveForRestoreException() {}
		public UserActiveForRestoreException(string message) : base(message) {}
		public UserActiveForRestoreException(string message, Exception innerException) : base(message,innerException) {}
		protected UserActiveForRestoreException(SerializationInfo info, StreamingContext context) : base(info,context) {}
	}
}
