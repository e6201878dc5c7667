namespace WelmeVio.Traverser
{
	public static class ReparsePoint
	{
		/// <summary>
		/// Name-surrogate tags (mount points, symbolic links) point at other places; every other
		/// tag (deduplication, HSM, single instance storage …) stands for the file's own data.
		/// </summary>
		const uint NameSurrogateBit = 0x20000000;

		/// <summary>
		/// Whether a reparse point file holds its own data, so it is copied as a plain file rather
		/// than handled as a link.
		/// </summary>
		public static bool DoTreatReparsePointAsFile(FileInfo fileInfo)
		{
			return fileInfo.IsReparsePoint && !fileInfo.IsDirectory && (fileInfo.ReparsePointTag & NameSurrogateBit) == 0;
		}
	}
}
