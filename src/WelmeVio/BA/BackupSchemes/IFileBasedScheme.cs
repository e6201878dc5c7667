/*
 * A scheme's settable backup file name and its read-only AllowFileNaming flag.
 */
namespace WelmeVio.BA.BackupSchemes
{
	public interface IFileBasedScheme
	{
		string BackupFilename { get; set; }
		bool AllowFileNaming { get; }
	}
}
