using ESEDatabaseReaderLib;

namespace LordaRio.DataProvider.ESE
{
    /// <summary>
    /// The browser's connection to an Exchange database file: connected while a database is open.
    /// </summary>
    public class EseClient
    {
        private EseDatabase _database;

        public bool IsConnected
        {
            get { return _database != null; }
        }

        /// <summary>
        /// Throws what the database reader throws when the file can't be opened.
        /// </summary>
        public void Open(string path, bool withLogs)
        {
            _database = new EseDatabase(path, withLogs);
        }

        public void Close()
        {
            _database = null;
        }
    }
}
