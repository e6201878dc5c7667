using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// FTP MKD command.
	/// </summary>
	internal class CreateFolderFtpCommand : FtpCommand
	{
		/// <summary>
		/// Never empty after public construction; the constructor rejects null and zero-length
		/// names.
		/// </summary>
		private string m_folder = string.Empty;
		


		/// <summary>
		/// Creates a new <see cref="CreateFolderFtpCommand"/> object by specifying
		/// the path of the folder to be created.
		/// </summary>
		/// <param name="folder">The folder to be created.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="folder" /> is a null reference. </exception>
		/// <exception cref="System.ArgumentException"><paramref name="folder" /> is a zero-length string. </exception>
		public CreateFolderFtpCommand(string folder)
		{
			// Null and empty names are refused here so the command text is never a bare "MKD".
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("The folder name cannot be empty.", "folder");
			}
			m_folder = folder;
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected CreateFolderFtpCommand(CreateFolderFtpCommand template) : base(template)
		{
			m_folder = template.m_folder;
		}


		/// <summary>
		/// Gets the path of the folder being created.
		/// </summary>
		public string Folder
		{
			get
			{
				return m_folder;
			}
		}

		
		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new CreateFolderFtpCommand(this);
		}

		
		public override string ToString()
		{
			// The path is appended as given, with no quoting or escaping; a name containing spaces
			// is sent unchanged.
			return "MKD " + m_folder;
		}
	}
}
