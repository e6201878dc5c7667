/*
 * Builds the DELE command that removes a file from the current working directory. The file name is
 * checked at construction and sent as it is, and reply handling is inherited.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "delete a file".
	/// </summary>
	internal class DeleteFileFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The name of a file to erase in the current working directory.
		/// </summary>
		private string m_filename = string.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new DeleteFileFtpCommand object.
		/// </summary>
		/// <param name="filename">The name of a file to erase in the current working directory.</param>
		public DeleteFileFtpCommand(string filename)
		{
			// Null and empty names are refused, so the command always names a file.
			if (filename == null) throw new ArgumentNullException("filename");
			if (filename.Length == 0) throw new ArgumentException("The filename cannot be empty.", "filename");

			m_filename = filename;
		}

		/// <summary>
		/// Initializes a copy of an existing DeleteFileFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected DeleteFileFtpCommand(DeleteFileFtpCommand template) : base(template)
		{
			// The copy keeps the same file name; base(template) copies the base state.
			m_filename = template.m_filename;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the name of the file remove from current directory.
		/// </summary>
		public string Filename
		{
			get { return m_filename; }
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new DeleteFileFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			// The name is appended without quoting. For example, "a.txt" gives "DELE a.txt".
			return "DELE " + m_filename;
		}
	}
}
