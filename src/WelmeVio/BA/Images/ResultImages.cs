/*
 * Lists result kinds for images and reports. ResultImagesType gives each kind a localized
 * description, and its aliases fold many status names onto one value with the same description;
 * for example Failed, Error and SnapshotFailed all equal Failure (9). ResultImagesType32 and
 * ResultImagesType24 are separate, smaller numberings that do not line up with the main enum or
 * with each other.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.Images {
	[LocalizedSetting]
	public enum ResultImagesType {
		[Description("None")]
		None,
		[Description("Unknown")]
		Unknown,
		[Description("Debug")]
		Debug,
		[Description("Information")]
		Information,
		[Description("Successful")]
		Success,
		[Description("Minor Warning")]
		MinorWarning,
		[Description("Major Warning")]
		MajorWarning,
		[Description("Skipped")]
		Skipped,
		[Description("Timeout")]
		Timeout,
		[Description("Failure")]
		Failure,
		[Description("Aborted")]
		Aborted,
		[Description("Queued")]
		Queued,
		[Description("Running")]
		Running,
		[Description("Not Defined")]
		NotDefined,
		[Description("Successful with Alerts")]
		SuccessfulWithAlerts,
		/// <summary>
		/// CompressionOther is the last real member, value 15, and is shown as "Other".
		/// </summary>
		[Description("Other")]
		CompressionOther,
		// The names the other screens and reports use for the results above.
		[Description("Successful")]
		Successful = Success,
		[Description("Successful")]
		Succeeded = Success,
		[Description("Successful")]
		Check = Success,
		[Description("Successful")]
		Finished = Success,
		[Description("Information")]
		Info = Information,
		[Description("Information")]
		Message = Information,
		/// <summary>
		/// Normal maps to None (0), the enum's default value, so an unset ResultImagesType reads as
		/// both None and Normal.
		/// </summary>
		[Description("None")]
		Normal = None,
		[Description("Minor Warning")]
		Warning = MinorWarning,
		[Description("Minor Warning")]
		SuccessfulWithMinorWarnings = MinorWarning,
		[Description("Major Warning")]
		Warning2 = MajorWarning,
		[Description("Major Warning")]
		SuccessfulWithMajorWarnings = MajorWarning,
		[Description("Skipped")]
		SnapshotSkipped = Skipped,
		[Description("Failure")]
		Failed = Failure,
		[Description("Failure")]
		Error = Failure,
		/// <summary>
		/// MinorError and MajorError both collapse to Failure (9), unlike Warning and Warning2,
		/// which stay split into MinorWarning (5) and MajorWarning (6).
		/// </summary>
		[Description("Failure")]
		MinorError = Failure,
		[Description("Failure")]
		MajorError = Failure,
		[Description("Failure")]
		Critical = Failure,
		[Description("Failure")]
		SnapshotFailed = Failure,
		[Description("Aborted")]
		Cancelled = Aborted,
		[Description("Running")]
		InProgress = Running
	}

	/// <summary>
	/// Success is 0 here but 1 in ResultImagesType24, and Warning is 1 here but 0 there, so the two
	/// are not interchangeable by number.
	/// </summary>
	public enum ResultImagesType32 {
		Success, // 0
		Warning, // 1
		MinorWarning, // 2
		Error // 3
	}

	public enum ResultImagesType24 {
		warning, // 0
		success, // 1
		minorWarning, // 2
		failure, // 3
		abort // 4
	}
}
