/*
 * Bit flags of licensed capabilities, combined with |; for example SQL | Cloud gives 0x00004008,
 * and a capability is present when its bit survives an &. Most members carry a localized
 * description, but None, Trial, Standalone, Foundation, FileReplication and Zip have none.
 */
using WelmeVio.Globalization;
using System;

namespace WelmeVio.BA.Licensing {
  [LocalizedSetting]
  [Flags]
  public enum BACapabilities : uint {
	  None = 0,
    Trial = 0x00000001,
	  Standalone = 0x00000002,
	  Foundation = 0x00000004,

	  [Description("SQL Continuous")]
	  SQL = 0x00000008,

	  [Description("Exchange Mailbox Backup")]
	  ExchangeMailbox = 0x00000010,

	  [Description("Advanced Open Files")]
	  OpenFiles = 0x00000020,

	  [Description("PrineRex")]
	  ImagingNtbackup = 0x00000040,

	  FileReplication = 0x00000080,

	  [Description("Offsite Backups")]
	  RSync = 0x00000100,

	  Zip = 0x00000200,

	  [Description("Tape Archiving")]
	  ZipToTape = 0x00000400,

	  [Description("Hyper-V Advanced")]
	  HyperVRestoreConsole = 0x00000800,

	  [Description("Exchange Granular")]
	  ExchangeGranularAddOn = 0x00001000,

	  [Description("MultiSite Manager")]
	  MultiSiteManager = 0x00002000,

	  [Description("Cloud Backup")]
	  Cloud = 0x00004000,

	  [Description("Imaging Backup")]
	  ERImagingClassic = 0x00008000,

	  [Description("Exchange VSS Backup")]
	  ExchangeVSS = 0x00010000,

	  [Description("HyperV VSS Backup")]
	  HyperVVSS = 0x00020000,

	  [Description("Other VSS Application Backup")]
	  OtherVSS = 0x00040000,

	  /// <summary>
	  /// The bits from 0x00080000 up to 0x02000000 are unassigned, so this jumps straight to
	  /// 0x04000000.
	  /// </summary>
	  [Description("License usage")]
	  UsageBasedLicense = 0x04000000,


	  [Description("PrineRex Server")]
	  ServerOnly = 0x08000000,
	  
	  [Description("Virtual Server")]
	  VirtualOnly = 0x10000000,

	  [Description("Physical Server")]
	  PhysicalOnly = 0x20000000,

	  /// <summary>
	  /// WorkingFromHome and WorkstationOnly are separate bits that share the description "PrineRex
	  /// Desktop", so the text alone cannot tell them apart.
	  /// </summary>
	  [Description("PrineRex Desktop")]
	  WorkingFromHome = 0x40000000,

	  [Description("PrineRex Desktop")]
	  WorkstationOnly = 0x80000000,


  }
}
