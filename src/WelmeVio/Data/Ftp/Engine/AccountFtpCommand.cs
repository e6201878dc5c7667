using System;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the "ACCT" command.</summary>
	internal class AccountFtpCommand : FtpCommand {

		#region Class Variables

		/// <summary>The account name.</summary>
		private string		m_accountName	= string.Empty;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>AccountFtpCommand</b> class.</summary>
		/// <param name="accountName">The account name.</param>
		public AccountFtpCommand(string accountName) {

			// Validation
			if (accountName == null)
				throw new ArgumentNullException("accountName");
			// An empty name throws here.
			if (accountName.Length == 0)
				throw new ArgumentException("The account name cannot be empty.", "accountName");

			// Saving parameters
			m_accountName = accountName;
		}

		/// <summary>Initializes a new instance of the <b>AccountFtpCommand</b> class.</summary>
		public AccountFtpCommand() {}

		/// <summary>Initializes a new instance of the <b>AccountFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected AccountFtpCommand(AccountFtpCommand template) : base(template) {

			// Copying template content
			m_accountName = template.m_accountName;
		}

		#endregion

		#region Properties

		/// <summary>Gets the account name.</summary>
		public string AccountName {
			get {
				return m_accountName;
			}
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new AccountFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>The command string that will be transmitted to
		/// the FTP server for this command.</returns>
		public override string ToString() {
			return "ACCT " + m_accountName;
		}

		#endregion

	}
}
