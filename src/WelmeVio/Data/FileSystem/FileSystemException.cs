using System;
using System.Runtime.Serialization;

using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.FileSystem
{
	#region FileSystemException Class

	/// <summary>
    /// This exception is the base for all exceptions
    /// that can happen inside an operation of the filesystem.
    /// </summary>
    [Serializable]
    public class FileSystemException : ApplicationException
    {
        /// <summary>
        /// The item that caused the excetpion
        /// </summary>
        private FileSystemItem m_item;

        /// <summary>
        /// When an item is attached, its type and full name are added to the message on separate
        /// lines.
        /// </summary>
        public override string Message
        {
            get
            {
                // Get the generic message
                string message = base.Message;
                
                // If the item information is available, add it to the message
                if (this.Item != null)
                {
                    // Reading FullName may throw for a broken item; the message then falls back to
                    // the base text.
                    try
                    {
                        return message +
                            WelmeVio.Data.Utils.Environment.XceedEnvironment.NewLine +
                            "Type: " + this.Item.GetType().ToString() +
                            WelmeVio.Data.Utils.Environment.XceedEnvironment.NewLine +
                            "FullName: " + this.Item.FullName;
                    }
                    catch
                    {
                        //Ignore any problems
                    }
                }

                //Return the base-message
                return message;
            }
        }

        /// <summary>
        /// Creates a new instance of the FileSystemException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        public FileSystemException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="inner">The exception that caused this exception</param>
        public FileSystemException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="item">The item that caused the failure.</param>
        public FileSystemException(string message, FileSystemItem item)
            : base(message)
        {
            // The item is kept only for reporting and is not part of the serialized data.
            m_item = item;
        }

        /// <summary>
        /// Creates a new instance of the FileSystemException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="item">The item that caused the failure.</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemException(string message, FileSystemItem item, Exception inner)
            : base(message, inner)
        {
            m_item = item;
        }

		/// <summary>
        /// Creates a new instance of the FileSystemException class 
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming information</param>
        public FileSystemException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

		/// <summary>
        /// Get the underlying item which caused the failure.
        /// </summary>
        public FileSystemItem Item
        {
            // The item is settable so it can be attached after the exception is built.
            get
            {
                return m_item;
            }
            set
            {
                m_item = value;
            }
        }

    }

	#endregion FileSystemException Class

	#region FileSystemInternalException Class

    #region Class Preamble

	/// <summary>
	/// This exception is used to indicate that an unexpected failure occurred
	/// inside the Filesystem classes.
	/// </summary>
	/// <remarks>
	/// If you get this exception, it is likely a bug within the Filesystem classes.
	/// </remarks>

	#endregion Class Preamble

    public class FileSystemInternalException : FileSystemException
    {
        /// <summary>
        /// Used by the constructors that take no message.
        /// </summary>
        private const string m_defaultMessage =
            "An unexpected internal failure occurred in the FileSystem component, or one of its descendants.";

        #region Constructors

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        public FileSystemInternalException()
            : base(FileSystemInternalException.m_defaultMessage)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="item">The item that caused the failure.</param>
        public FileSystemInternalException(FileSystemItem item)
            : base(FileSystemInternalException.m_defaultMessage, item)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception.</param>
        public FileSystemInternalException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="item">The item that caused the failure.</param>
        public FileSystemInternalException(string message, FileSystemItem item)
            : base(message, item)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemInternalException(Exception inner)
            : base(FileSystemInternalException.m_defaultMessage, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="item">The item that caused the failure.</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemInternalException(FileSystemItem item, Exception inner)
            : base(FileSystemInternalException.m_defaultMessage, item, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemInternalException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemInternalException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="item">The item that caused the failure.</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemInternalException(string message, FileSystemItem item, Exception inner)
            : base(message, item, inner)
        {
        }

		#endregion Constructors
	}

    #endregion FileSystemInternalException Class

	#region FileSystemIOException Class

    /// <summary>
    /// This exception is used to indicate that an I/O failure occurred
    /// while accessing a file system item.
    /// </summary>
    public class FileSystemIOException : FileSystemException
    {
        /// <summary>
        /// Used only by the constructor that takes an item and an inner exception.
        /// </summary>
        private const string m_defaultMessage = "An I/O exception occurred while reading from or writing to a file item.";

        #region Constructors

        /// <summary>
        /// Creates a new instance of the FileSystemIOException class.
        /// </summary>
        /// <param name="item">The item that caused the failure.</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemIOException(FileSystemItem item, Exception inner)
            : base(FileSystemIOException.m_defaultMessage, item, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemIOException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception</param>
        /// <param name="item">The item that caused the failure.</param>
        /// <param name="inner">The inner exception that caused the situation</param>
        public FileSystemIOException(string message, FileSystemItem item, Exception inner)
            : base(message, item, inner)
        {
        }

        /// <summary>
        /// Creates a new instance of the FileSystemIOException class.
        /// </summary>
        /// <param name="message">The text to be written in the exception.</param>
        public FileSystemIOException(string message)
            : base(message)
        {
        }

        #endregion Constructors
    }
    #endregion FileSystemIOException Class
}
