namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// The exception that is thrown when an unspecified error has occurred while
	/// accessing Windows system resources.
	/// </summary>
	public class QuickZipException : System.ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the QuickZipException class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error</param>
		public QuickZipException(string message) : base (message) {}


		/// <summary>
		/// Initializes a new instance of the QuickZipException class
		/// with a specified error message and a reference to the inner exception
		/// that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// (<strong>Nothing</strong> in Visual Basic) if no inner exception is specified.
		/// </param>
		public QuickZipException(string message, System.Exception inner)
			: base(message, inner)
		{
		}
	}
}
