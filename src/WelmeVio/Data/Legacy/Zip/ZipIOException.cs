using System;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// The exception that is thrown when an IO error occurs while accessing a zip file.
	/// </summary>
	public class ZipIOException : ZipException
	{
		/// <summary>
		/// This default message is used by the constructors that take no message argument.
		/// </summary>
		private const string m_defaultMessage =
			"An IO exception occurred while reading from or writing to the zip file.";


		/// <summary>
		/// Initializes a new instance of the ZipIOException class.
		/// </summary>
		public ZipIOException()
			: base(m_defaultMessage)
		{
		}


		/// <summary>
		/// Initializes a new instance of the ZipIOException class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ZipIOException(string message)
			: base(message)
		{
		}


		/// <summary>
		/// Initializes a new instance of the ZipIOException class
		/// with a reference to the zip file that caused the exception.
		/// </summary>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		public ZipIOException(AbstractFile zipFile)
			: base(m_defaultMessage, zipFile)
		{
		}


		/// <summary>
		/// Initializes a new instance of the ZipIOException class
		/// with a specified error message and a reference to the zip file that caused
		/// the exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		public ZipIOException(string message, AbstractFile zipFile)
			: base(message, zipFile)
		{
		}


		/// <summary>
		/// Initializes a new instance of the ZipIOException class
		/// with a reference to the zip file that caused the exception.
		/// </summary>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// if no inner exception is specified.
		/// </param>
		public ZipIOException(AbstractFile zipFile, Exception inner)
			: base(m_defaultMessage, zipFile, inner)
		{
		}


		/// <summary>
		/// Initializes a new instance of the ZipIOException class
		/// with a specified error message and a reference to the zip file that caused
		/// the exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// (<strong>Nothing</strong> in Visual Basic) if no inner exception is specified.
		/// </param>
		public ZipIOException(string message, AbstractFile zipFile, Exception inner)
			: base(message, zipFile, inner)
		{
		}
	}
}
