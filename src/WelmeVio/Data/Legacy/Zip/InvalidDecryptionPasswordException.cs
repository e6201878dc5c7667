using System;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// The exception that is thrown when an invalid decryption password is used
	/// to decrypt the contents of an encrypted zip file.
	/// </summary>
	public class InvalidDecryptionPasswordException : ZipException
	{
		/// <summary>
		/// This default message is used by the constructors that take no message argument.
		/// </summary>
		private const string m_defaultMessage =
			"The data could not be decrypted with the supplied decryption password.";


		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class.
		/// </summary>
		public InvalidDecryptionPasswordException()
			: base(m_defaultMessage)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		public InvalidDecryptionPasswordException(string message)
			: base(message)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class
		/// with a reference to the evil file that caused the exception.
		/// </summary>
		/// <param name="zipFile">
		/// The zip file that contains the data that could not be decrypted.
		/// </param>
		public InvalidDecryptionPasswordException(AbstractFile zipFile)
			: base(m_defaultMessage, zipFile)
		{
		}

		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class
		/// with a specified error message and a reference to the evil file
		/// that caused the exception.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		/// <param name="zipFile">
		/// The zip file that contains the data that could not be decrypted.
		/// </param>
		public InvalidDecryptionPasswordException(
			string message,
			AbstractFile zipFile)
			: base(message, zipFile)
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class.
		/// </summary>
		/// <param name="zipFile">
		/// The zip file that contains the data that could not be decrypted.
		/// </param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// if no inner exception is specified.
		/// </param>
		public InvalidDecryptionPasswordException(
			AbstractFile zipFile,
			Exception inner )
			: base( m_defaultMessage, zipFile, inner )
		{
		}


		/// <summary>
		/// Initializes a new instance of the InvalidDecryptionPasswordException class.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error.
		/// </param>
		/// <param name="zipFile">
		/// The zip file that contains the data that could not be decrypted.
		/// </param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null reference
		/// (Nothing in Visual Basic) if no inner exception is specified.
		/// </param>
		public InvalidDecryptionPasswordException(
			string message,
			AbstractFile zipFile,
			Exception inner)
			: base(message, zipFile, inner)
		{
		}
	}
}
