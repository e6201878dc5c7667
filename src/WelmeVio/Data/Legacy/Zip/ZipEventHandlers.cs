using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	public delegate void ReadingZipItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);

	public delegate void BuildingZipItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);

	public delegate void BuildingZipByteProgressionEventHandler(object sender, ByteProgressionEventArgs e);

	public delegate void CopyingZipByteProgressionEventHandler(object sender, ByteProgressionEventArgs e);

	public delegate void GatheringZipContentByteProgressionEventHandler(object sender, ByteProgressionEventArgs e);

	public delegate void DiskRequiredEventHandler(object sender, DiskRequiredEventArgs e);

	/// <summary>
	/// Whether a zip file's contents changed since it was last written.
	/// </summary>
	internal enum Dirtiness
	{
		Clean,
		Dirty
	}
}
