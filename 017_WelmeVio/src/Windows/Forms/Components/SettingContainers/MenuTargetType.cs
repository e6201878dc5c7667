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
	}
}
