namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// Types of action available for a backup job / engine.
	/// </summary>
	public enum EngineActionType
	{
		/// <summary>
		/// Run the job / engine immediately.
		/// </summary>
		RunNow
				
	}
}
