namespace WelmeVio.Windows.Automation
{
	/// <summary>
	/// Windows API values the automation structures carry.
	/// </summary>
	public static class API
	{
		/// <summary>
		/// How a window is shown (the SW_ values of WINDOWPLACEMENT.showCmd).
		/// </summary>
		public enum ShowWindowConsts
		{
			SW_HIDE = 0,
			SW_SHOWNORMAL = 1,
			SW_SHOWMINIMIZED = 2,
			SW_SHOWMAXIMIZED = 3,
		}
	}
}
