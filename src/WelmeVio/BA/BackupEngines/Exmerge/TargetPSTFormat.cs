namespace WelmeVio.BA.BackupEngines.Exmerge
{
	using WelmeVio.Globalization;

	/// <summary>
	/// Specifies the desired target format for PST files.
	/// </summary>
	public enum TargetPSTFormat
	{
		/// <summary>Create ANSI PST files using Exchange MAPI as recommended by Microsoft (2GB limit).</summary>
		[Description("Create ANSI PST files using Exchange MAPI as recommended by Microsoft (2GB limit)")]
		ExchangeANSI,
		/// <summary>Create Unicode PST files using Outlook MAPI (no file size limit).</summary>
		[Description("Create Unicode PST files using Outlook MAPI (no file size limit)")]
		OutlookUnicode,
		/// <summary>Create ANSI PST files using Outlook MAPI (2GB limit, not recommended).</summary>
		[Description("Create ANSI PST files using Outlook MAPI (2GB limit, not recommended)")]
		OutlookANSI,
	}
}
