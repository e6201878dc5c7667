namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// The Windows release whose wbadmin output patterns the parsers use. Autodetect stands for
	/// the release of the running machine (WbadminStrings.AutodetectOS); the Windows 10 and 11
	/// builds are told apart by their release id.
	/// </summary>
	public enum OperatingSystem
	{
		Autodetect,
		Vista,
		Server2008,
		Windows7,
		Server2008r2,
		Windows8,
		Server2012,
		Windows8Point1,
		Server2012r2,
		Windows1507,
		Windows1511,
		Windows1607,
		Windows1703,
		Windows1809,
		Windows1903,
		Windows2004
	}
}
