using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SolteLin.Burner
{
    #region enums

    /// <summary>
    /// Represents a set of constants which specifies the DVD-Video image integrity check mode.
    /// </summary>
    public enum VideoDVDValidation
    {
        /// <summary>
        /// Performs all DVD-Video files integrity checks.
        /// </summary>
        Full = -1,  // &FFFFFFFF
        /// <summary>
        /// Performs a minimal set of DVD-Video files integrity checks.
        /// </summary>
        Minimal = 0 // &00000000  
    }


    /// <summary>
    /// Represents a set of constants which specifies possible DVD-Video errors.
    /// </summary>
    public enum VideoDVDError
    {
        /// <summary>
        /// Indicates the absence of error.
        /// </summary>
        Success = 0x0, // Success.
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VideoTsIfoSize = 0x07000002, // "VIDEO_TS.IFO" file has an unexpected size.
        /// <summary>
        /// Indicates an inaccessible DVD-Video.
        /// </summary>
        VideoTsIfoAccess = 0x07000001, // "VIDEO_TS.IFO" file cannot be accessed.
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        [Obsolete("Not used anymore.", false)]
        VideoTsVobSize = 0x07000004, // "VIDEO_TS.VOB" file has an unexpected size.
        /// <summary>
        /// Indicates an inaccessible DVD-Video.
        /// </summary>
        VideoTsVobAccess = 0x07000003, // "VIDEO_TS.VOB" file cannot be accessed.
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsIfoSize = 0x07000006, // "VTS_XX_0.IFO" file has an unexpected size.
        /// <summary>
        /// Indicates an inaccessible DVD-Video.
        /// </summary>
        VtsIfoAccess = 0x07000005, // "VTS_XX_0.IFO" file cannot be accessed.
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsVobSize = 0x07000008,
        /// <summary>
        /// Indicates an inaccessible DVD-Video.
        /// </summary>
        VtsVobAccess = 0x07000007,
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsVobIfoIncorrectSize = 0x0700000D,
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsVobNotExpected = 0x0700000C,
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsVobNotFound = 0x0700000B,
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        VtsIfoCorrupted = 0x07000009, // "VTS_XX_0.IFO" file is corrupted.
        /// <summary>
        /// Indicates a corrupted DVD-Video.
        /// </summary>
        InvalidVTSSearchPointer = 0x0700000A // Invalid "VTS search pointer" in "VIDEO_TS.IFO" file.
    }


    /// <summary>
    /// Represents a set of constants which specifies possible write methods.
    /// </summary>
    public enum WriteMethod
    {
        /// <summary>
        /// Unknown method.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Packet method.
        /// </summary>
        Packet = 1,
        /// <summary>
        /// TAO method.
        /// </summary>
        Tao = 2,
        /// <summary>
        /// SAO method.
        /// </summary>
        Sao = 4,
        /// <summary>
        /// RAW DAO method.
        /// </summary>
        RawDao = 8,
        /// <summary>
        /// RAW DAO 2352 bytes/sector method.
        /// </summary>
        RawDao2352 = 16,
        /// <summary>
        /// Full RAW DAO method.
        /// </summary>
        FullRawDao = 32,
        /// <summary>
        /// DVD DAO method.
        /// </summary>
        DvdDao = 128,
        /// <summary>
        /// DVD incremental method.
        /// </summary>
        DvdIncremental = 64,
        /// <summary>
        /// DVD layer jump recording method.
        /// </summary>
        DvdLayerJump = 256,
        /// <summary>
        /// Blu-ray write method.
        /// </summary>
        BluRay = 512

    }
    #endregion


    /// <summary>
    /// Contract for building a DVD-Video image. The Set methods return false on failure, and
    /// LastError then holds the VideoDVDError code that explains why.
    /// </summary>
    public interface VideoDVD : IDisposable
	{
		/// <summary>
		/// The result is marshalled as a one-byte boolean (U1), so native callers see a single byte
		/// rather than a four-byte BOOL.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetImageLayoutFromFolder(string sourceFolder);

		/// <summary>
		/// Sets the layout from a caller-built DataFile tree in place of a folder scan. Failure is
		/// reported the same way, through the return value and LastError.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetImageLayout(DataFile imageLayout);

		/// <summary>
		/// Holds the layout accepted by the last successful Set call.
		/// </summary>
		DataFile ImageLayout
		{
			get;
		}

		/// <summary>
		/// Success is 0. The other values all fall in the 0x07000000 range, so a nonzero value
		/// always means the last Set call failed.
		/// </summary>
		VideoDVDError LastError
		{
			get;
		}

		/// <summary>
		/// Turns any VideoDVDError, not only LastError, into readable text.
		/// </summary>
		string GetErrorMessage(VideoDVDError error);

		/// <summary>
		/// Full is -1, which has every bit set (0xFFFFFFFF), and Minimal is 0. Other values can
		/// still be cast in, since the enum does not restrict them.
		/// </summary>
		VideoDVDValidation Validation
		{
			get;
			// The shown code binds the chosen mode to no call order, so it is set before the Set
			// call whose checks it should govern.
			set;
		}
	}
}
