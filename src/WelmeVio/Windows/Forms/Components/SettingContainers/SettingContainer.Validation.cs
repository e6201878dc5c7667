using WelmeVio.Windows.Forms.Validation;

namespace WelmeVio.Windows.Forms.Components
{
	public partial class SettingContainer
	{
		/// <summary>
		/// Checks the panel and shows the failures to the user, who may ignore them where that
		/// is allowed. True when the entries pass or the user ignored the failures.
		/// </summary>
		public bool ValidateMe()
		{
			ValidateShell validateShell = new ValidateShell(this, this);
			return validateShell.Validate();
		}
	}
}
