using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// FTP DELE command.
	/// </summary>
	internal class DeleteFileFtpCommand : FtpCommand
	{
		/// <summary>
		/// Never empty after public construction; null and empty names are rejected.
		/// </summary>
		private string m_filename = string.Empty;


		/// <summary>
		/// Creates a new <see cref="DeleteFileFtpCommand"/> object by specifying
		/// the path of the file to be deleted.
		/// </summary>
		/// <param name="filename">The path of the file to be deleted.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="filename" /> is a null reference. </exception>
		/// <exception cref="System.ArgumentException"><paramref name="filename" /> is a zero-length string </exception>
		public DeleteFileFtpCommand(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException("filename");
			}
			if (filename.Length == 0)
			{
				throw new ArgumentException("The filename cannot be empty.", "filename");
			}
			m_filename = filename;
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected DeleteFileFtpCommand(DeleteFileFtpCommand template) : base(template)
		{
			m_filename = template.m_filename;
		}

		
		/// <summary>
		/// Gets the name of the file to be deleted.
		/// </summary>
		public string Filename
		{
			get
			{
				return m_filename;
			}
		}

		
		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new DeleteFileFtpCommand(this);
		}
		
		public override string ToString()
		{
			// The path is sent verbatim after DELE, without quoting.
			return "DELE " + m_filename;
		}
	}
}
