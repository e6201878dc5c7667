using System.Collections.Generic;

namespace WelmeVio.Windows.Forms.Validation
{
	/// <summary>
	/// A form part that checks its own entries. It adds one message to errorStringList for each
	/// wrong entry and returns false if there was any; it sets abortValidation to stop the
	/// checks that follow and disableBypass to forbid the user ignoring the failure.
	/// </summary>
	public interface IValidatable
	{
		bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass);
	}
}
