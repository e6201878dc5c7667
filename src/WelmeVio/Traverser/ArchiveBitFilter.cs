/*
 * Filters files by their archive bit, returning that bit as the filter's result.
 */
namespace WelmeVio.Traverser {
	[System.Serializable]
	public class ArchiveBitFilter : Filter {
		protected override bool FilterFile (FileInfo fileInfo)
		{
			return fileInfo.ArchiveBit;
		}
	}
}
