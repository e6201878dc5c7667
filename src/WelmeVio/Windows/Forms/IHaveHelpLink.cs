namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// A page that has its own help page.
	/// </summary>
	public interface IHaveHelpLink
	{
		string HelpLink { get; }
	}
}
