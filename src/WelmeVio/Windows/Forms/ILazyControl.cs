namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// A page that builds its contents only when it is first shown, in Initialize.
	/// </summary>
	public interface ILazyControl
	{
		void Initialize();
	}
}
