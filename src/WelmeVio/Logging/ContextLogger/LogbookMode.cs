namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Specifies logbook mode.
	/// </summary>
	public enum LogbookMode
	{
		/// <summary>
		/// Logbook is off.
		/// </summary>
		Off = 0,
		/// <summary>
		/// Log items are cached before they are written in 1 transation.  This improves performance.
		/// </summary>
		Cached = 1,
		/// <summary>
		/// Logbook is on, logging each item as it is recieved.
		/// </summary>
		On = 2
	}
}
