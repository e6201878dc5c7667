using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using SolteLin.Burner;

namespace WelmeVio.Burner
{
	/// <summary>
	/// The mode the burner should write things to disc in.
	/// </summary>
	public enum BurnMode
	{
		/// <summary>
		/// Overwrite anything on the media
		/// </summary>
		Overwrite,

		/// <summary>
		/// Append, if possible
		/// </summary>
		Append,

		/// <summary>
		/// Write a new disc: the name older callers use for Overwrite
		/// </summary>
		Burn = Overwrite
	}

	/// <summary>
	/// Handler that takes the progress of a burn operation
	/// </summary>
	public delegate void BurnerProgressHandler( long bytesBurnt, long totalBytes );

	/// <summary>
	/// Handler that takes a simple status message of a burn operation
	/// </summary>
	public delegate void BurnerStatusHandler( string status );

	/// <summary>
	/// Handler that takes a message of any type
	/// </summary>
	public delegate void BurnerMessageHandler( string message );

	/// <summary>
	/// Handler that is called before a burn operation starts
	/// </summary>
	public delegate void DataWriteStartHandler( long totalBytes );

	/// <summary>
	/// Handler that is called after a burn operation finishes
	/// </summary>
	public delegate void DataWriteFinishHandler();

	/// <summary>
	/// Kinds of disc media a drive can hold, from pressed discs to recordable and rewritable CD,
	/// DVD and Blu-ray. Unknown is the first member, so it is the default value of an unassigned
	/// field of this type.
	/// </summary>
	public enum DiscType
	{
		Unknown,
		CdRom,
		CdR,
		CdRw,
		DvdRom,
		DvdMinusR,
		DvdRamRw,
		DvdMinusRw,
		DvdMinusRDL,
		DvdPlusRw,
		DvdPlusR,
		DvdPlusRDL,
		BdRom,
		BdRSrm,
		BdRRrm,
		BdRe,
		BdRSrmPow		
	}
}
