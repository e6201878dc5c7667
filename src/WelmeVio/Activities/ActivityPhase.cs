/*
 * Three named values, Prepare, Execute and Skip, numbered 0, 1 and 2 by default.
 */
namespace WelmeVio.Activities
{
	public enum ActivityPhase
	{
		Prepare,
		Execute,
		Skip
	}
}
