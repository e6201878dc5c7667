namespace WelmeVio.Data.Utils.Storage
{
	/// <summary>
	/// Where a storage item stands against the storage file: not placed yet, stored as it is,
	/// changed and to be written again, or removed.
	/// </summary>
	internal enum StorageItemState
	{
		Unassigned,
		UpToDate,
		NeedUpdate,
		Discarded
	}
}
