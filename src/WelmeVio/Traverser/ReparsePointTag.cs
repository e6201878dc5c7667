/*
 * Named uint constants for reparse-point tags. Code can compare a reported tag against these names
 * instead of against raw numbers.
 */
namespace WelmeVio.Traverser {
	/// <summary>
	/// Reparse Point tags
	/// Reference:
	///     ntifs.h
	///     http://msdn.microsoft.com/en-us/library/windows/desktop/aa365511(v=vs.85).aspx
	/// </summary>
	 public static class ReparsePointTag {
		/// <summary>
		/// Zero marks the absence of a tag. Every other constant here is nonzero.
		/// </summary>
		public const uint IO_REPARSE_TAG_NONE = 0x00000000;
		
		public const uint IO_REPARSE_TAG_CSV     = 0x80000009;
		public const uint IO_REPARSE_TAG_DEDUP   = 0x80000013;
		public const uint IO_REPARSE_TAG_DFS     = 0x8000000A;
		public const uint IO_REPARSE_TAG_DFSR    = 0x80000012;
		public const uint IO_REPARSE_TAG_HSM     = 0xC0000004;
		public const uint IO_REPARSE_TAG_HSM2    = 0x80000006;
		public const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
		public const uint IO_REPARSE_TAG_NFS     = 0x80000014;
		public const uint IO_REPARSE_TAG_SIS     = 0x80000007;
		public const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
		public const uint IO_REPARSE_TAG_WIM     = 0x80000008;
	}
}
