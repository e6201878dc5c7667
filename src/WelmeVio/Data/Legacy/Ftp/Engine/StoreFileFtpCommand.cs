using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends STOR to upload a local file, a disk file or a stream under a name the caller chooses.
	/// </summary>
	internal class StoreFileFtpCommand : BaseStoreFileFtpCommand
	{
		private string m_remoteFilename = String.Empty;

		public StoreFileFtpCommand(AbstractFile localFile, string remoteFilename) : base(localFile)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			m_remoteFilename = remoteFilename;
		}

		public StoreFileFtpCommand(string localFilename, string remoteFilename) : base(localFilename)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			m_remoteFilename = remoteFilename;
		}

		public StoreFileFtpCommand(Stream source, string remoteFilename) : base(source)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			m_remoteFilename = remoteFilename;
		}

		/// <summary>
		/// Without a local source; the base class decides what is sent.
		/// </summary>
		public StoreFileFtpCommand(string remoteFilename)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			m_remoteFilename = remoteFilename;
		}

		protected StoreFileFtpCommand(StoreFileFtpCommand template) : base(template)
		{
			m_remoteFilename = template.m_remoteFilename;
		}

		public override string RemoteFilename
		{
			get { return m_remoteFilename; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new StoreFileFtpCommand(this);
		}

		public override string ToString()
		{
			return "STOR " + m_remoteFilename;
		}
	}
}
