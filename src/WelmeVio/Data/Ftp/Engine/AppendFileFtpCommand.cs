using System;
using System.IO;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Implementation of the "APPE" verb.</summary>
	internal class AppendFileFtpCommand : BaseStoreFileFtpCommand {

		#region Class Variables

		/// <summary>The name of the file to transfer.</summary>
		private string		m_remoteFilename	= string.Empty;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>AppendFileFtpCommand</b> class.</summary>
		/// <param name="localFile">The local file that
		/// should be appended to the remote file.</param>
		/// <param name="remoteFilename">The name of the remote file that
		/// should be appended.</param>
		public AppendFileFtpCommand(AbstractFile localFile, string remoteFilename) : base(localFile) {			

			// Validation
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			// A remote name is required in every form of the constructor, because the APPE line
			// sends it as its only argument.
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			// Remote filename
			m_remoteFilename = remoteFilename;
		}

		/// <summary>Initializes a new instance of the <b>AppendFileFtpCommand</b> class.</summary>
		/// <param name="localFilename">The name of the local file that
		/// should be appended to the remote file.</param>
		/// <param name="remoteFilename">The name of the remote file that
		/// should be appended.</param>
		public AppendFileFtpCommand(string localFilename, string remoteFilename) : base(localFilename) {

			// Validation
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			// Remote filename
			m_remoteFilename = remoteFilename;
		}

		/// <summary>Initializes a new instance of the <b>AppendFileFtpCommand</b> class.</summary>
		/// <param name="source">The source stream from which to read the local data.</param>
		/// <param name="remoteFilename">The name of the remote file that
		/// should be appended.</param>
		public AppendFileFtpCommand(Stream source, string remoteFilename) : base(source) {

			// Validation
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			// Remote filename
			m_remoteFilename = remoteFilename;
		}

		/// <summary>Initializes a new instance of the <b>AppendFileFtpCommand</b> class.</summary>
		/// <param name="remoteFilename">The name of the remote file that
		/// should be appended.</param>
		public AppendFileFtpCommand(string remoteFilename) : base() {

			// Validation
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			// This form leaves the local file null. ProcessData then returns false right away, and
			// LocalFileSize reports 0.
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			// Remote filename
			m_remoteFilename = remoteFilename;
		}

		/// <summary>Initializes a new instance of the <b>AppendFileFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected AppendFileFtpCommand(AppendFileFtpCommand template) : base(template) {

			// Copying template content
			m_remoteFilename = template.m_remoteFilename;
		}

		#endregion

		#region Properties

		/// <summary>Gets the name of the remote file to transfer.</summary>
		public override string RemoteFilename {
			get {
				return m_remoteFilename;
			}
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new AppendFileFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>The command string that will be transmitted to
		/// the FTP server for this command.</returns>
		public override string ToString() {
			return "APPE " + m_remoteFilename;
		}

		#endregion

	}
}
