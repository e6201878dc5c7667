using WelmeVio.Functional;

namespace WelmeVio.Zip
{
	/// <summary>
	/// One item the input streamer found: its place in the walk (serial, from 1), path, the path its data is read from (in a snapshot), file
	/// information and whether its data goes into this archive (an incremental backup leaves
	/// unchanged files in the earlier one).
	/// </summary>
	public class InputStreamInfo
	{
		public ulong Serial;
		public Traverser.Path Path;
		public Traverser.Path SourcePath;
		public Traverser.FileInfo FileInfo;
		public bool IncludeInBackup;
		public string PathInZip;
	}

	/// <summary>
	/// One item for the output streamer: the input item and, for a file in the archive, the pipe
	/// holding its entry as the compressor wrote it (local header, data, data descriptor) with its
	/// central header; Nothing when the item is only recorded in the catalogue or was skipped.
	/// </summary>
	public class OutputStreamInfo
	{
		public InputStreamInfo Input;
		public Maybe<Pipe.Pipe> Entry;
		public ZipItemInfo ItemInfo;
		public bool Skipped;
	}
}
