using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>Represents an FTP command sequence responsible for renaming a given file on a remote FTP server.</summary>
	/// <remarks>
	/// <para>The sequence consists of two commands: a rename-from and a rename-to. The rename-from command issues the
	/// RNFR command to nominate a file to rename, while the rename-to command issues the RNTO command to rename the
	/// nominated file.</para>
	/// </remarks>
	internal class RenameFileFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="RenameFileFtpCommandSequence" /> class.</summary>
		/// <param name="fromCommand">The command to nominate a file to rename.</param>
		/// <param name="toCommand">The command to rename the nominated file.</param>
		public RenameFileFtpCommandSequence(RenameFromFtpCommand fromCommand, RenameToFtpCommand toCommand) : base(new BaseFtpCommand[] {
			fromCommand,
			toCommand
		})
		{
			// The checks run after the base class has already been given the commands.
			if (fromCommand == null) throw new ArgumentNullException("fromCommand");
			if (toCommand == null) throw new ArgumentNullException("toCommand");
		}

		/// <summary>Initializes a new instance of the <see cref="RenameFileFtpCommandSequence" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected RenameFileFtpCommandSequence(RenameFileFtpCommandSequence template) : base(template)
		{
		}

		#endregion

		#region Exposed

		/// <summary>Returns an exact copy of this command sequence.</summary>
		/// <returns>An exact copy of this command sequence.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return(new RenameFileFtpCommandSequence(this));
		}

		#endregion
	}
}
