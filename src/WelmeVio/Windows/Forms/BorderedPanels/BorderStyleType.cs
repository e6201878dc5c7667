namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// A ready-made border look that BorderStyleProvider gives a bordered control.
	/// </summary>
	public enum BorderStyleType
	{
		None = 0,
		Standard = 1,
	}
}
