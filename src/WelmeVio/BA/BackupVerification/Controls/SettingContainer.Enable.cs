namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// Switching a setting container on or off as a whole: the verification scope controls
	/// override it to switch their inner controls too.
	/// </summary>
	public partial class SettingContainer
	{
		public virtual void Enable(bool enable)
		{
			Enabled = enable;
		}
	}
}
