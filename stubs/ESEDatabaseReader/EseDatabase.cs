// Stand-in for ESEDatabaseReaderLib, the reader of Exchange databases (.edb) over Windows' own
// database engine, the Extensible Storage Engine (esent.dll). That engine is part of Windows and
// can't be had here: opening a database says so.
using System;

namespace ESEDatabaseReaderLib
{
	public class EseException : Exception
	{
		public EseException(string message)
			: base(message)
		{
		}
	}

	public class EseDatabase
	{
		/// <summary>
		/// Opens the database at path (its transaction logs beside it replayed when withLogs).
		/// </summary>
		public EseDatabase(string path, bool withLogs)
		{
			throw new EseException(string.Format("The Exchange database {0} can't be opened: it is read through Windows' Extensible Storage Engine (esent.dll), which only Windows has.", path));
		}
	}
}
