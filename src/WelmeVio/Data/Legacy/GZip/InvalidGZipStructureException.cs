/*
 * Exception for gzip data that cannot be parsed. The one-argument file constructor supplies a
 * fixed default message, and the two-argument constructor takes a custom one; both record the gzip
 * file as the failing item, so the inherited Message can add that item's host file name. The
 * internal constructor records no item.
 */
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.GZip
{
    /// <summary>
    /// The exception that is thrown when gzip cannot be opened.
    /// </summary>
    public class InvalidGZipStructureException : GZipException
    {
        //===========================================================
        // Class members
        //===========================================================
        private const string DefaultMessage = "The internal structure of the gzip file is invalid. The file may be corrupted, or it may not be a gzip file.";

        //===========================================================
        // Constructors
        //===========================================================
        public InvalidGZipStructureException(AbstractFile gzipFile) : this(DefaultMessage, gzipFile) {}

        public InvalidGZipStructureException(string message, AbstractFile gzipFile) : base(message, gzipFile) {}

        internal InvalidGZipStructureException(string message) : base(message) {}
   }
}
