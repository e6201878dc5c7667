/*
 * Constants that pair each public placeholder written in angle brackets with an internal
 * two-character percent code; callers use the public names, and the ForSfx codes stay inside the
 * assembly.
 */
namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	/// <summary>
	/// Only const members are declared, so their values are compiled into any code that references
	/// them.
	/// </summary>
	public sealed class Variables
	{
		public const string ErrorNumber = "<ErrorNumber>";
		internal const string ErrorNumberForSfx = "%e";

		public const string DiskNumber = "<DiskNumber>";
		internal const string DiskNumberForSfx = "%n";

		public const string DestinationFile = "<DestinationFile>";
		internal const string DestinationFileForSfx = "%f";

		public const string DestinationFolder = "<DestinationFolder>";
		internal const string DestinationFolderForSfx = "%d";

		public const string SfxFolder = "<SfxFolder>";
		internal const string SfxFolderForSfx = "%e";

		public const string WindowsFolder = "<WindowsFolder>";
		internal const string WindowsFolderForSfx = "%w";

		public const string SystemFolder = "<SystemFolder>";
		internal const string SystemFolderForSfx = "%s";

		public const string TempFolder = "<TempFolder>";
		internal const string TempFolderForSfx = "%t";

		public const string RandomFolder = "<RandomFolder>";
		internal const string RandomFolderForSfx = "%r";

		public const string ProgramFilesFolder = "<ProgramFilesFolder>";
		internal const string ProgramFilesFolderForSfx = "%p";

		public const string SystemDrive = "<SystemDrive>";
		internal const string SystemDriveForSfx = "%v";
	}
}
