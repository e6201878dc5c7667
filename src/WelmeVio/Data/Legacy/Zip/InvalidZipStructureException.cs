using System;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// The exception that is thrown when the internal structure of the zip file
	/// that is being read does not appear to be valid.
	/// </summary>
	public class InvalidZipStructureException : ZipException
	{
		/// <summary>
		/// This default message is used by the constructors that take no message argument.
		/// </summary>
		private const string m_defaultMessage =
			"The internal structure of the zip file is invalid. " +
			"The file may be corrupted, or it may not be a zip file.";


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class.
		/// </summary>
		public InvalidZipStructureException()
			: base(m_defaultMessage)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		public InvalidZipStructureException(string message)
			: base(message)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class
		/// with a reference to the evil file that caused the exception.
		/// </summary>
		/// <param name="zipFile">
		/// The zip file that contains corrupted data.
		/// </param>
		public InvalidZipStructureException(AbstractFile zipFile)
			: base(m_defaultMessage, zipFile)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class
		/// with a specified error message and a reference to the evil file
		/// that caused the exception.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		/// <param name="zipFile">
		/// The zip file that contains corrupted data.
		/// </param>
		public InvalidZipStructureException(
			string message,
			AbstractFile zipFile)
			: base(message, zipFile)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class.
		/// </summary>
		/// <param name="zipFile">
		/// The zip file that contains corrupted data.
		/// </param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// if no inner exception is specified.
		/// </param>
		public InvalidZipStructureException(
			AbstractFile zipFile,
			Exception inner)
			: base(m_defaultMessage, zipFile, inner)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidZipStructureException class.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		/// <param name="zipFile">
		/// The zip file that contains corrupted data.
		/// </param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// (Nothing in Visual Basic) if no inner exception is specified.
		/// </param>
		public InvalidZipStructureException(
			string message,
			AbstractFile zipFile,
			Exception inner)
			: base(message, zipFile, inner)
		{
		}
	}
}
