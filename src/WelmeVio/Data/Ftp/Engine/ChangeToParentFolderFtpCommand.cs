namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the "CDUP" command.</summary>
	internal class ChangeToParentFolderFtpCommand : FtpCommand {

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>ChangeToParentFolderFtpCommand</b> class.</summary>
		public ChangeToParentFolderFtpCommand() : base() {}

		/// <summary>Initializes a new instance of the <b>ChangeToParentFolderFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected ChangeToParentFolderFtpCommand(ChangeToParentFolderFtpCommand template) : base(template) {}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new ChangeToParentFolderFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns><b>CDUP</b></returns>
		public override string ToString() {
			return "CDUP";
		}

		#endregion

	}
}
