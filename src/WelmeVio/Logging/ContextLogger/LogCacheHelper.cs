namespace WelmeVio.Logging.ContextLogger {
	using System;
	using System.Text;
	using System.Runtime.Remoting.Contexts;

	///<summary>
	///Helper class which allows the client application to manage the cache.
	/// </summary>
	[Serializable]
	[LogbookAttribute(ObjectAccessTypes.None, true)]
	public class LogCacheHelper : ContextBoundObject {

		///<summary>
		/// Purge Cache
		/// </summary>
		public void Purge() {}


		///<summary>
		/// Dump Cache
		/// </summary>
		///<return>Returns a string with the cache content</return>
		public StringBuilder Dump() {return null;}


		///<summary>
		/// Dump Cache to file
		/// </summary>
		///<return>Returns a full path to the stored file with the cache content</return>
		public string DumpToFile() {return null;}


		///<summary>Adds the log entry to the cache</summary>
		///<param name="logbookEntry">Populated log entry from a LogSink</param>
		internal void AddEntry(LogbookEntry logbookEntry) {}
	}
}
