namespace WelmeVio.Windows.Forms.Wizard
{
	/// <summary>
	/// What moved the wizard: Normal when it first shows a step, or the button pressed.
	/// </summary>
	public enum WizardAction
	{
		Normal,
		Back,
		Next,
		Finish,
	}
}
