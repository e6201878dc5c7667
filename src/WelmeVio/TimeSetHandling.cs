namespace WelmeVio
{
	public enum TimeSetHandling
	{
		/// <summary>
		/// Tells how a given time is interpreted when it is set.
		/// </summary>
		Relaxed_UniversalTime = 0,
		Strict_MustBeValidLocalTime = 1,
		Automatic_AdjustLocalTime = 2,
		/// <summary>A skipped local time moves on to the first valid minute after it.</summary>
		EnsureValidTimeStep = 3
	}
}
