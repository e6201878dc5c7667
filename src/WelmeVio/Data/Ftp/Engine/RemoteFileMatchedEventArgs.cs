using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>Provides information a <see cref="MatchRemoteFilesFtpCommandSequence.RemoteFileMatched" /> event.</summary>
	internal class RemoteFileMatchedEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="RemoteFileMatchedEventArgs" /> class.</summary>
		/// <param name="remoteFile">The remote file information object for the remote file matched.</param>
		/// <param name="localFile">An instance that represents the file to be created.</param>
		public RemoteFileMatchedEventArgs(FtpItemInfo remoteFile, AbstractFile localFile)
		{
			// Both values are required, so handlers can use them without null checks.
			if (remoteFile == null) throw new ArgumentNullException("remoteFile");
			if (localFile == null) throw new ArgumentNullException("localFile");
			m_remoteFile = remoteFile;
			m_localFile = localFile;
		}

		#endregion

		#region Exposed
	
		/// <summary>Gets the file information object for the remote file matched.</summary>
		/// <value>An instance of <see cref="FtpItemInfo" />.</value>
		public FtpItemInfo RemoteFile
		{
			get
			{
				return(m_remoteFile);
			}
		}

		/// <summary>Gets an instance representing the file to be created.</summary>
		/// <value>An instance of <see cref="AbstractFile" />.</value>
		public AbstractFile LocalFile
		{
			get
			{
				return(m_localFile);
			}
		}

		#endregion

		#region Implementation

		private FtpItemInfo m_remoteFile;
		private AbstractFile m_localFile;

		#endregion
	}
}
