namespace CopyAssist
{
	/// <summary>
	/// What a copy does with files already at the destination: keep them and add only new
	/// files, replace those the source has changed, or make the destination a mirror of the
	/// source (removing what the source no longer has).
	/// </summary>
	public enum OverwritingOptions
	{
		AddNewFilesOnly,
		AddNewCopyUpdatedFilesOnly,
		Mirror
	}
}
