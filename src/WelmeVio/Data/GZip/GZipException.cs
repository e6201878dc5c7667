/*
 * Serves as the base exception for gzip errors, adding the host gzip file's full name to the
 * message when the item has a host file.
 */
using System;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.GZip
{
	public abstract class GZipException : FileSystemException
	{
		public override string Message
		{
			get
			{
				string theMessage = base.Message;

				// Item is checked here, so this getter also works when no item has been
				// supplied.
				if( Item != null && Item.HostFile != null )
				{
					// If building the extended text throws, the exception is swallowed and the
					// plain base message is returned.
					try
					{
						return theMessage + WelmeVio.Data.Utils.Environment.XceedEnvironment.NewLine + "GZip file: " + Item.HostFile.FullName;
					}
					catch{}
				}

				return theMessage;
			}
		}

		/// <summary>
		/// Each shorter constructor passes null for the item or inner exception it lacks.
		/// </summary>
		public GZipException( string message ) : 
			this( message, null, null ) {}
		public GZipException( string message, Exception inner ) : 
			this( message, null, inner ) {}
		public GZipException( string message, FileSystemItem item ) : 
			this( message, item, null ) {}
		public GZipException( string message, FileSystemItem item, Exception inner ) : 
			base( message, item, inner ) {}
	}
}
