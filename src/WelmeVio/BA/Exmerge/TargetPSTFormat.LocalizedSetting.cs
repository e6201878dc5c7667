/*
 * Enumerates the three PST output formats, each tagged with a description of its MAPI source,
 * encoding and size limit.
 */
namespace WelmeVio.BA.Exmerge
{
	using System.Resources;
	using System.Windows.Forms;
	using WelmeVio.Globalization;

	[LocalizedSettingAttribute()]
	public enum TargetPSTFormat
	{
		[DescriptionAttribute("Create ANSI PST files using Exchange MAPI as recommended by Microsoft (2GB limit)")]
		ExchangeANSI = 0,
		[DescriptionAttribute("Create Unicode PST files using Outlook MAPI (no file size limit)")]
		OutlookUnicode = 1,
		[DescriptionAttribute("Create ANSI PST files using Outlook MAPI (2GB limit, not recommended)")]
		OutlookANSI = 2
	}
}
