namespace WelmeVio.Windows.Forms.Components.SettingContainers
{
	/// <summary>
	/// Summary description for MenuTargetTypes.
	/// </summary>
	public enum MenuTargetType
	{
		/// <summary>
		/// Help is the only target, with the value zero.
		/// </summary>
		Help = 0,
		/// <summary>
		/// The Windows settings (e.g. the backup type of the Windows imaging).
		/// </summary>
		WindowsInfo = 1,
	}
}
