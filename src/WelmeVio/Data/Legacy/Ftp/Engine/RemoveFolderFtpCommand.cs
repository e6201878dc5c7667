using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends RMD for one folder; the name must be non-empty and is sent as given.
	/// </summary>
	internal class RemoveFolderFtpCommand : FtpCommand
	{
		private string m_folder = String.Empty;

		public RemoveFolderFtpCommand(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("The folder name cannot be empty.", "folder");
			m_folder = folder;
		}

		protected RemoveFolderFtpCommand(RemoveFolderFtpCommand template) : base(template)
		{
			m_folder = template.m_folder;
		}

		public string Folder
		{
			get { return m_folder; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new RemoveFolderFtpCommand(this);
		}

		public override string ToString()
		{
			return "RMD " + m_folder;
		}
	}
}
