/*
 * Signals gzip data that cannot be parsed, using a default text when no message is given.
 */
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.GZip
{
	public class InvalidGZipStructureException : GZipException
	{
		private const string DefaultMessage = 
			"The internal structure of the gzip file is invalid. The file may " +
			"be corrupted, or it may not be a gzip file.";

		/// <summary>
		/// The file is passed to the base as the item, so Message can add its host file's name.
		/// </summary>
		public InvalidGZipStructureException( AbstractFile gzipFile ) : 
			this( DefaultMessage, gzipFile ) {}
		public InvalidGZipStructureException( string message, AbstractFile gzipFile ) : 
			base( message, gzipFile ) {}

		/// <summary>
		/// No item is stored here, so Message returns the plain text.
		/// </summary>
		internal InvalidGZipStructureException( string message ) : 
			base( message ) {}
	}
}
