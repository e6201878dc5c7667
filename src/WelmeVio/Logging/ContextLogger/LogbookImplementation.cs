namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Specifies logbook storage and retrieval mechanism.
	/// </summary>
	public enum LogbookImplementation 
	{
		/// <summary>
		/// Specifies flat file.
		/// </summary>
		FlatFile = 0
	}
}
