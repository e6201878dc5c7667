using System;
using System.Runtime.Serialization;

namespace WelmeVio.DB
{
	/// <summary>
	/// Custom exception thrown when the user cancels an operation. Used to simplify error handling higher up.
	/// </summary>
	[Serializable]
	public class UserCancelledException : ApplicationException
	{
		/// <summary>
		/// Exposes the standard constructor set, including the protected serialization one for
		/// crossing serialization boundaries.
		/// </summary>
		public UserCancelledException() {}
		public UserCancelledException(string message) : base(message) {}
		public UserCancelledException(string message, Exception innerException) : base(message,innerException) {}
		protected UserCancelledException(SerializationInfo info, StreamingContext context) : base(info,context) {}
	}
}
