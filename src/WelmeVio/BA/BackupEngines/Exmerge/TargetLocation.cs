namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// PST format change actions
	/// </summary>
	public enum PSTFormatChangeAction
	{
		/// <summary>
		/// Do nothing. Remaining backups for the current period may fail.
		/// </summary>
		[WelmeVio.Globalization.Description("Do nothing. Remaining backups for the current period may fail.")]
		NoAction,

		/// <summary>
		/// Rename existing PST file(s) for the current period. Items for the current period will be re-exported in the new format.
		/// </summary>
		[WelmeVio.Globalization.Description("Rename existing PST file(s) for the current period. Items for the current period will be re-exported in the new format.")]
		RenameCurrentPeriod
	}


	/// <summary>
	/// Whether a domain controller is used: chosen automatically, always, never, or an explicitly
	/// given one.
	/// </summary>
	public enum DomainControllerSettingEnum
	{
		Automatic,
		Always,
		Never,
		Explicit,
	}


	/// <summary>
	/// Whether a mailbox needs recovery: none, only after customer confirmation, or recovery is
	/// performed.
	/// </summary>
	public enum MailboxRecoveryAction
	{
		NoneRequired,
		CustomerConfirmationRequired,
		PerformRecovery
	}
}
