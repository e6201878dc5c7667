namespace WelmeVio.Data.Utils.Storage
{
	/// <summary>
	/// What a storage does when an item is added under a name it already holds.
	/// </summary>
	internal enum DuplicateItemAction
	{
		Replace,
		Skip,
		Rename
	}
}
