using System;
using System.Globalization;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the "ALLO" command.</summary>
	internal class AllocateFtpCommand : FtpCommand {

		#region Class Variables

		/// <summary>The maximum file size.</summary>
		private long	m_maxFileSize		= 0L;

		/// <summary>The maximum record size.</summary>
		private long	m_maxRecordSize		= -1L;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>AllocateFtpCommand</b> class.</summary>
		/// <param name="maxFileSize">The maximum file size.</param>
		/// <param name="maxRecordSize">The maximum record size.</param>
		public AllocateFtpCommand(long maxFileSize, long maxRecordSize) {

			// Validation
			if (maxFileSize < 0)
				throw new ArgumentException("The maximum file size cannot be negative.", "maxFileSize");
			// The value -1 means no record size is given; anything lower than that is rejected.
			if (maxRecordSize < -1)
				throw new ArgumentException("The maximum record size cannot be less than -1.", "maxRecordSize");

			// Saving properties
			m_maxFileSize	 = maxFileSize;
			m_maxRecordSize  = maxRecordSize;
		}

		/// <summary>Initializes a new instance of the <b>AllocateFtpCommand</b> class.</summary>
		/// <param name="maxFileSize">The maximum file size.</param>
		public AllocateFtpCommand(long maxFileSize) : this(maxFileSize, -1) {}

		/// <summary>Initializes a new instance of the <b>AllocateFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected AllocateFtpCommand(AllocateFtpCommand template) : base(template) {

			// Copying template content
			m_maxFileSize	 = template.m_maxFileSize;
			m_maxRecordSize  = template.m_maxRecordSize;
		}

		#endregion

		#region Properties

		/// <summary>Gets the maximum file size.</summary>
		public long MaxFileSize {
			get {
				return m_maxFileSize;
			}
		}

		/// <summary>Gets the maximum record size.</summary>
		public long MaxRecordSize {
			get {
				return m_maxRecordSize;
			}
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new AllocateFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>The command string that will be transmitted to
		/// the FTP server for this command.</returns>
		public override string ToString() {
			string command = "ALLO " + m_maxFileSize.ToString(CultureInfo.InvariantCulture);
			// The record part is added only when a size was given; for example (1000, 512) gives
			// "ALLO 1000 R 512", while (1000) gives "ALLO 1000".
			if (m_maxRecordSize != -1)
				command += " R " + m_maxRecordSize.ToString(CultureInfo.InvariantCulture);
			return command;
		}

		#endregion

	}
}
