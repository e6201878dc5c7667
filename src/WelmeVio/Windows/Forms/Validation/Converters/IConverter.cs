namespace WelmeVio.Windows.Forms.Validation.Converters
{
	/// <summary>
	/// Turns what the user typed into the form the setting keeps, before it is checked.
	/// </summary>
	public interface IConverter
	{
		string Convert(string textToConvert);
	}
}
