namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Summary description for ILogbook.
	/// </summary>
	public interface ILogbook
	{
		/// <summary>
		/// Adds a log item to the logbook.
		/// </summary>
		void AddEntry(LogbookEntry logbookEntry);

		/// <summary>
		/// Gets the log items in the logbook.
		/// </summary>
		LogbookEntry[] GetEntries();

		/// <summary>
		/// Gets the most recent x log items.
		/// </summary>
		LogbookEntry[] GetRecentEntries(int num);

		/// <summary>
		/// Clears the logbook.
		/// </summary>
		void Clear();
	}
}
