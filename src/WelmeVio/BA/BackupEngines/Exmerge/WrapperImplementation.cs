namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// Explicitly sets the desired wrapper implementation
	/// </summary>
	public enum WrapperImplementation
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet,
		/// <summary>
		/// Use legacy implementation
		/// </summary>
		ExbackupWrapper
	}
}
