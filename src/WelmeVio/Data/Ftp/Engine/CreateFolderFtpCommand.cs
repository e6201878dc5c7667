/*
 * Builds the MKD command that creates a folder in the current working directory. The folder name
 * is checked once at construction and sent exactly as given, and reply handling is inherited from
 * FtpCommand.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "create a directory".
	/// </summary>
	internal class CreateFolderFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The name of a folder to create in the current working directory.
		/// </summary>
		private string m_folder = string.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new CreateFolderFtpCommand object.
		/// </summary>
		/// <param name="folder">The name of a folder to create in the current working directory.</param>
		public CreateFolderFtpCommand(string folder)
		{
			// Null and empty names are both refused, so ToString can never produce a bare "MKD "
			// line.
			if (folder == null) throw new ArgumentNullException("folder");
			if (folder.Length == 0) throw new ArgumentException("The folder name cannot be empty.", "folder");

			m_folder = folder;
		}

		/// <summary>
		/// Initializes a copy of an existing CreateFolderFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected CreateFolderFtpCommand(CreateFolderFtpCommand template) : base(template)
		{
			// base(template) copies the base state, and the folder name is copied here.
			m_folder = template.m_folder;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the name of the directory to create in the current working directory.
		/// </summary>
		public string Folder
		{
			get { return m_folder; }
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new CreateFolderFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			// The name is appended without quoting or escaping. For example, "docs" gives "MKD
			// docs".
			return "MKD " + m_folder;
		}
	}
}
