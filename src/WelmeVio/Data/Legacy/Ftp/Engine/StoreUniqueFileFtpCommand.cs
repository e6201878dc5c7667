using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends STOU; the server picks the remote name, read back from its preliminary reply.
	/// </summary>
	internal class StoreUniqueFileFtpCommand : BaseStoreFileFtpCommand
	{
		private string m_uniqueFilename = String.Empty;

		public StoreUniqueFileFtpCommand(AbstractFile localFile) : base(localFile)
		{
		}

		public StoreUniqueFileFtpCommand(string localFilename) : base(localFilename)
		{
		}

		public StoreUniqueFileFtpCommand(Stream source) : base(source)
		{
		}

		public StoreUniqueFileFtpCommand()
		{
		}

		protected StoreUniqueFileFtpCommand(StoreUniqueFileFtpCommand template) : base(template)
		{
		}

		/// <summary>
		/// Empty until the preliminary reply arrives, and stays empty if no name can be found in
		/// it.
		/// </summary>
		public override string RemoteFilename
		{
			get { return m_uniqueFilename; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new StoreUniqueFileFtpCommand(this);
		}

		public override string ToString()
		{
			return "STOU";
		}

		protected override void ProcessPreliminaryReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			RetrieveUniqueFilename(reply.Message);
			base.ProcessPreliminaryReply (commandChannel, reply);
		}

		private void RetrieveUniqueFilename(string message)
		{
			// Cleared first so a name from an earlier run is never reported.
			m_uniqueFilename = String.Empty;

			// Tries " for name", then the last word, then the text after the last ':'. For "150
			// FILE: a1b2 for x9." the name is "x9"; a final period is dropped.
			int filenameIndex = message.LastIndexOf(" for ");
			if (filenameIndex == -1)
			{
				filenameIndex = message.LastIndexOf(' ');
				if (filenameIndex == -1)
				{
					filenameIndex = message.LastIndexOf(':');
					if (filenameIndex != -1)
					{
						m_uniqueFilename = message.Substring(filenameIndex + 1);
					}
					return;
				}
				m_uniqueFilename = message.Substring(filenameIndex + 1);
				return;
			}
			if (message.EndsWith("."))
				m_uniqueFilename = message.Substring(filenameIndex + 5, message.Length - filenameIndex - 6);
			else
				m_uniqueFilename = message.Substring(filenameIndex + 5, message.Length - filenameIndex - 5);
		}
	}
}
