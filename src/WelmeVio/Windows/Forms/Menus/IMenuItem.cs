namespace WelmeVio.Windows.Forms.Menus
{
	/// <summary>
	/// An entry of a menu container: its key in the menu, the object it stands for, and
	/// whether it is the one selected.
	/// </summary>
	public interface IMenuItem
	{
		string Key { get; }

		object Tag { get; set; }

		bool Selected { get; set; }
	}
}
