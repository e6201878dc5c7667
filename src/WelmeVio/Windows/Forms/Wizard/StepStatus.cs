namespace WelmeVio.Windows.Forms.Wizard
{
	/// <summary>
	/// Where a step stands, as the side list of steps shows it.
	/// </summary>
	public enum StepStatus
	{
		Pending,
		InProgress,
		Complete,
		SkippedBefore,
		SkippedAfter,
	}
}
