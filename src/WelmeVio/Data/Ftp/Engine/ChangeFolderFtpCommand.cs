using System;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the "CWD" command.</summary>
	internal class ChangeFolderFtpCommand : FtpCommand {

		#region Class Variables

		/// <summary>Whether the path is a symbolic link.</summary>
		private bool		m_link		= false;

		/// <summary>The name of the folder.</summary>
		private string		m_folder	= string.Empty;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>ChangeFolderFtpCommand</b> class.</summary>
		/// <param name="folder">The name of the folder, to change to it.</param>
		public ChangeFolderFtpCommand(string folder) {

			// Validation
			if (folder == null)
				throw new ArgumentNullException("folder");

			// Saving parameters
			m_folder = folder;
		}

		/// <summary>Initializes a new instance of the <b>ChangeFolderFtpCommand</b> class.</summary>
		/// <param name="folder">The name of the folder, to change to it.</param>
		/// <param name="link">Whether the folder is a symbolic link.</param>
		public ChangeFolderFtpCommand(string folder, bool link) : this(folder) {
			// The link flag is stored but does not change the CWD line that is produced.
			m_link = link;
		}

		/// <summary>Initializes a new instance of the <b>ChangeFolderFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected ChangeFolderFtpCommand(ChangeFolderFtpCommand template) : base(template) {

			// Copying template content
			m_folder	= template.m_folder;
			m_link		= template.m_link;
		}

		#endregion

		#region Properties

		/// <summary>Gets the name of the folder.</summary>
		public string Folder {
			get {
				return m_folder;
			}
		}

		/// <summary>Gets a value indicating whether this path
		/// is a symbolic link.</summary>
		public bool Link {
			get {
				return m_link;
			}
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new ChangeFolderFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>The command string that will be transmitted to
		/// the FTP server for this command.</returns>
		public override string ToString() {
			// A null folder is rejected in the constructor, but an empty one gives "CWD " with
			// nothing after it.
			return "CWD " + m_folder;
		}

		#endregion

	}
}
