using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Zip
{
	/// <summary>
	/// The settings sections of the zip engine's classes: the engine's own, stored on its own or
	/// inside its job like the other engines' (BackupEngine's Relaxed).
	/// </summary>
	internal enum Classes
	{
		ZipEngineSettings = ClassSectionType.SingleOrContained,
	}
}
