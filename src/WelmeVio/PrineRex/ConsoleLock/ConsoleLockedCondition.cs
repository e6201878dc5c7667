/*
 * Lists the reasons a console can be locked, each with a display description; an unlock request
 * carries one of these values, so the numbers are fixed.
 */
using WelmeVio.Globalization;

namespace WelmeVio.PrineRex.ConsoleLock
{
	public enum ConsoleLockedCondition
	{
		[Description("Unknown. Please escalate to dev team.")]
		Unknown = 0,
		[Description("Password is lost.")]
		ConsoleLockPasswordLost = 1,
		[Description("The lock is damaged (registry settings or encryption key was either removed or tampered with).")]
		ConsoleLockDamaged = 2,
		[Description("The scheduler service is not running.")]
		SchedulerDown = 3
	}
}
