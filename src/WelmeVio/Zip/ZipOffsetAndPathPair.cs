namespace WelmeVio.Zip
{
	using WelmeVio.Traverser;

	/// <summary>
	/// This class holds a onetime use file offset and corresponding path pair.
	/// </summary>
    internal class ZipOffsetAndPathPair
	{
        /// <summary>
        /// Values are fixed at construction and exposed read-only, so a pair cannot be retargeted
        /// after it is created.
        /// </summary>
        private ulong offset;
		private Path path;
		private bool isFile;

		public ZipOffsetAndPathPair(ulong offset, Path path, bool isFile)
		{
			this.offset= offset;
			this.path= path;
			this.isFile= isFile;
		}

        public ulong Offset
		{
			get { return offset; }
		}
		public Path Path
		{
			get { return path; }
		}
		public bool IsFile
		{
			get { return isFile; }
		}
	}
}
