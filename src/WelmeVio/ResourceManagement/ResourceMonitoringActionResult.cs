namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// What a monitoring action found out about its resource.
	/// </summary>
	public enum ResourceMonitoringActionResult
	{
		/// <summary>Its user still needs it: leave it.</summary>
		StillInUse,
		/// <summary>Its user is gone and it is still there: clean it up.</summary>
		Orphaned,
		/// <summary>It is gone already: stop watching it.</summary>
		AlreadyCleanedUp,
	}
}
