using System;

namespace WelmeVio.Activities
{
	/// <summary>
	/// Where an activity stands: not started, running, or how it ended.
	/// </summary>
	[Serializable]
	public enum ActivityStatus
	{
		Unknown,
		NotStarted,
		Executing,
		Success,
		Warning,
		Error,
		Skipped,
		Cancelled
	}
}
