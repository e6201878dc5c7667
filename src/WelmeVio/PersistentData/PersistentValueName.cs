namespace WelmeVio.PersistentData
{
	/// <summary>
	/// The installation values PersistentDataManager keeps a copy of in the registry; the name is
	/// the registry value's name.
	/// </summary>
	public enum PersistentValueName
	{
		InstallationGuid
	}
}
