using System;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Utils.Environment;

namespace WelmeVio.Data.Legacy.GZip
{
	/// <summary>
	/// Defines the exception that is thrown when an gzip exception occurs inside the WelmeVio.Data.Legacy.
	/// This exception can be thrown by the WelmeVio.Data.Legacy or its assemblies.
	/// </summary>
    public abstract class GZipException : FileSystemException
    {
        //===========================================================
        // Class members
        //===========================================================
        public override string Message
        {
            get
            {
                string message = base.Message;

                // The archive file's name is appended when it can be read. Any failure while
                // reading it falls back to the plain message.
                if (Item != null && Item.HostFile != null)
                {
                    try
                    {
                        return message + XceedEnvironment.NewLine + "GZip file: " + Item.HostFile.FullName;
                    }
                    catch {}
                }

                return message;
            }
        }

        //===========================================================
        // Constructors
        //===========================================================
        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipException class with a specified error message.
        /// </summary>
        public GZipException(string message) : this(message, null, null) {}

        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipException class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public GZipException(string message, Exception inner) : this(message, null, inner) {}

        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipException class 
        /// with a specified error message and the WelmeVio.Data.Legacy.FileSystem.FileItem where the exception occured.
        /// </summary>
        public GZipException(string message, FileSystemItem item) : this(message, item, null) {}

        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipException class 
        /// with a specified error message, the WelmeVio.Data.Legacy.FileSystem.FileSystemItem where the exception occured
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public GZipException(string message, FileSystemItem item, Exception inner) : base(message, item, inner) {}
   }
}
