/*
 * A plain struct of public fields for operating system properties; it is copied on assignment, and
 * its strings and Version stay null until set.
 */
using System;


namespace WelmeVio.SupportedApplications {
/// <summary>Define the canonical wmi.OperatingSystem interface here so it can be implemented using wmi calls</summary>
/// <remarks>
/// This includes all methods and properties of every Windows version including Vista, 2003, Windows 7 and 2008
/// so it should work for all OSs. It would probably be better to encapsulate it better into dynamic type structures
/// so it doesn't need to have all those features integrated into the structure like the SuiteMask bits.
/// </remarks>
public struct OperatingSystemInfo {
	public string OSName;
	public string BuildNumber;
	/// <summary>
	/// OSType has no zero member, so a default struct holds an undefined OSType.
	/// </summary>
	public OSType OSType;
	public uint SuiteMask;
	public uint ProductType;
	public ushort ServicePackMajor;
	public ushort ServicePackMinor;
	public string CSDVersion;		// Service Pack
	public uint SKU;
	public Version Version;
}
}
