using System.ComponentModel;

namespace WelmeVio.Ralledex.Api
{
	/// <summary>
	/// State of synchronisation process.
	/// </summary>
	public enum SyncState
	{
		[Description("0")]
		Invalid,
		[Description("1")]
		NotSynchronising,
		[Description("2")]
		Synchronising,
		[Description("3")]
		SyncronisationInterrupted,
		[Description("4")]
		SynchronisingToAmazonS3,
		[Description("5")]
		SyncronisationToAmazonS3Interrupted
	}

	/// <summary>
	/// Is the data container removable or fixed.
	/// </summary>
	public enum VdRemovable
	{
		/// <summary>
		/// The Description text differs from the numeric value here: Fixed is 0 but Removable is
		/// 0x10, while its Description is "1".
		/// </summary>
		[Description("0")]
		Fixed,
		[Description("1")]
		Removable = 0x00000010
	}

	/// <summary>
	/// Logical sector size of Ralledex VD window.
	/// </summary>
	public enum VdSectorSize
	{
		[Description("")]
		Default = 0,
		/// <summary>
		/// Each Description holds the size in bytes, so 0x200 is "512" and 0x1000 is "4096".
		/// </summary>
		[Description("512")]
		Sector512B = 0x00000200,
		[Description("4096")]
		Sector4K = 0x00001000
	}
}
