using System;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// Represents the exception that is thrown when an error occurs within the zip library.
	/// </summary>
	public class ZipException : FileSystemException
	{
		// The zip file being accessed.
		private AbstractFile m_zipFile;


		/// <summary>
		/// Gets the message that describes the current exception.
		/// </summary>
		/// <remarks>
		/// The property returns the value of the Message string that was
		/// passed to the constructor when the exception was thrown. If the exception
		/// has a reference to a zip file, its location is appended to the message.
		/// </remarks>
		public override string Message
		{
			get
			{
				// base.Message is read once, so the file location is added to it only once.
				string thisMessage = base.Message;
				if (this.ZipFile != null)
				{
					// Reading FullName can throw; the catch makes sure building the message never
					// raises a second exception from inside Message.
					try
					{
						// e.g. "Bad data" with a file at C:\a.zip becomes "Bad data", a newline,
						// then "Zip file: C:\a.zip".
						return thisMessage + WelmeVio.Data.Utils.Environment.XceedEnvironment.NewLine + "Zip file: " + this.ZipFile.FullName;
					}
					catch {} // Do nothing - just return the base message
				}

				return thisMessage;
			}
		}


		/// <summary>
		/// Initializes a new instance of the <c>ZipException</c> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ZipException(string message)
			: this(message, null, null, null) {}


		/// <summary>
		/// Initializes a new instance of the <c>ZipException</c> class
		/// with a specified error message and a reference to the zip file that
		/// caused the exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		public ZipException(string message, AbstractFile zipFile)
			: this(message, zipFile, null, null) {}


		/// <summary>
		/// Initializes a new instance of the <c>ZipException</c> class
		/// with a specified error message and a reference to the inner exception
		/// that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null
		/// reference if no inner exception is specified.
		/// </param>
		public ZipException(string message, AbstractFile zipFile, Exception inner)
			: this(message, zipFile, null, inner) {}


		/// <summary>
		/// Initializes a new instance of the <c>ZipException</c> class
		/// with a specified error message and a reference to the filesystem item that
		/// caused the exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		/// <param name="item">The item that is causing the exception.</param>
		public ZipException(string message, AbstractFile zipFile, FileSystemItem item)
			: this(message, zipFile, item, null) {}


		/// <summary>
		/// Initializes a new instance of the <c>ZipException</c> class
		/// with a specified error message and a reference to the inner exception
		/// that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="zipFile">The zip file that is causing the exception.</param>
		/// <param name="item">The item that is causing the exception.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception, or a null
		/// reference if no inner exception is specified.
		/// </param>
		public ZipException(string message, AbstractFile zipFile, FileSystemItem item, Exception inner)
			: base(message, item, inner)
		{
			// The zip file is kept here, while the item and inner exception go to
			// FileSystemException.
			m_zipFile = zipFile;
		}


		/// <summary>
		/// Gets or sets the zip file that is being accessed.
		/// </summary>
		public AbstractFile ZipFile
		{
			get { return m_zipFile; }
			// The setter lets a handler attach the zip file after the exception has been created.
			set { m_zipFile = value; }
		}
	}
}
