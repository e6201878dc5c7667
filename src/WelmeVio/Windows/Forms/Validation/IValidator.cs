using System.Collections.Generic;

namespace WelmeVio.Windows.Forms.Validation.Validators
{
	/// <summary>
	/// One rule that a piece of text must meet. Validate adds a message naming fieldDescription
	/// to errorMessages and returns false when the text breaks the rule.
	/// </summary>
	public interface IValidator
	{
		bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages);
	}
}
