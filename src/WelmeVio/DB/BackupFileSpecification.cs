/*
 * Builds and parses SQL backup file names shaped server-database-timestamp-type.bak, and wraps
 * each name as a comparable value. GetBackupFilename formats a name, the string constructor runs
 * ParseBackupFilename as its inverse, and SearchDirectories tries that constructor on every file
 * in the given directories, keeping those that parse. Formatting and parsing share the static
 * formats and type specifiers, which the static constructor sets before StaticSettings.Load runs.
 * Instances sort by file timestamp, then by start time.
 */
using System;
using System.IO;
using System.Collections;
using WelmeVio.Settings;

namespace WelmeVio.DB
{
	/// <summary>
	/// Used to specify the filename of a SQL backup.
	/// </summary>
	[Serializable]
	public class BackupFileSpecification : IComparable
	{

        /// <summary>
        /// Stands in for the backslash of a server\instance name inside a file name, because
        /// ParseBackupFilename splits off a directory at any backslash.
        /// </summary>
        private const string INSTANCE_SEPARATOR = "_^_";

		[StaticSetting] public static string DefaultBackupDateTimeFormat;
		[StaticSetting] public static string DefaultBackupFileNameFormat;
        [StaticSetting] public static string AlternateDefaultBackupFileNameFormat;
		[StaticSetting] public static string FullBackupSpecifier;
		[StaticSetting] public static string DifferentialBackupSpecifier;
		[StaticSetting] public static string TranLogBackupSpecifier;

		static BackupFileSpecification()
		{
			DefaultBackupDateTimeFormat	= "yyyyMMdd.HHmmss.fff";
			// Placeholders are server, database, timestamp and type, e.g.
			// SRV-Sales-yyyyMMdd.HHmmss.fff-FULL.bak; the timestamp uses dots, not dashes, so
			// splitting on '-' keeps it in one portion. DefaultBackupDateTimeFormat is copied into
			// this string now, so a later change to that field alone does not alter this format.
			DefaultBackupFileNameFormat	= "{0}-{1}-{2:" + DefaultBackupDateTimeFormat + "}-{3}.bak";
            // Used for server names containing '-': the parentheses let ParseBackupFilename cut
            // the server out whole before splitting the rest on '-'.
            AlternateDefaultBackupFileNameFormat = "({0})-{1}-{2:" + DefaultBackupDateTimeFormat + "}-{3}.bak";
			FullBackupSpecifier			= "FULL";
			DifferentialBackupSpecifier	= "DIFF";
			TranLogBackupSpecifier		= "TLOG";

			StaticSettings.Load(typeof(BackupFileSpecification));
		}

		public static string GetBackupFilename(string server, string database, DateTime backupDateTime, BackupType type)
		{
            // Example: server MY-SRV\INST gives (MY-SRV_^_INST)-Sales-…-FULL.bak, while SRV gives
            // SRV-Sales-…-FULL.bak.
            if (!server.Contains("-"))
            {
                return String.Format(DefaultBackupFileNameFormat, server.Replace("\\", INSTANCE_SEPARATOR), database, backupDateTime, GetTypeSpecifier(type));
            }
            else
            {
                return String.Format(AlternateDefaultBackupFileNameFormat, server.Replace("\\", INSTANCE_SEPARATOR), database, backupDateTime, GetTypeSpecifier(type));
            }
		}

		public static BackupFileSpecification[] SearchDirectories(string[] directories)
		{
			// Keyed by the rebuilt BackupFilename, so files mapping to the same name count once
			// and the result comes back sorted by that name string, not by time.
			SortedList specList = new SortedList();
			foreach (string directory in directories)
				foreach (string filename in Directory.GetFiles(directory))
				{
					// Names that fail to parse throw and are skipped; Directory.GetFiles sits
					// outside this try, so a missing directory still throws to the caller.
					try
					{
						BackupFileSpecification bSpec = new BackupFileSpecification(filename);
						if (!specList.ContainsKey(bSpec.BackupFilename))
							specList.Add(bSpec.BackupFilename, bSpec);
					}
					catch // not likely to be a sql backupfile anyway
					{
					}
				}
			return (BackupFileSpecification[]) new ArrayList(specList.Values).ToArray(typeof(BackupFileSpecification));
		}

		private static string GetTypeSpecifier(BackupType type)
		{
			switch (type)
			{
				case BackupType.Full:				return FullBackupSpecifier;
				case BackupType.Differential:		return DifferentialBackupSpecifier;
				case BackupType.TransactionLog:		return TranLogBackupSpecifier;
				default:	throw new ArgumentException("Invalid BackupType passed to SqlDb.BackupFileSpecification.GetTypeSpecifier");
			}
		}

		/// <summary>
		/// Example: C:\bak\(MY-SRV_^_INST)-Sales-&lt;ts&gt;-FULL.bak gives path C:\bak, the server
		/// from inside the brackets, then portions Sales, &lt;ts&gt;, FULL, and finally server
		/// MY-SRV\INST.
		/// </summary>
		private static void ParseBackupFilename(string filename, out string path, out string server, out string database, out DateTime backupDateTime, out BackupType type)
		{
			if (filename.Contains("\\"))
			{
				path = System.IO.Path.GetDirectoryName(filename);
				filename = System.IO.Path.GetFileName(filename);
			} else
			{
				path = "";
			}


			int numPortionsExpected = 4;
			bool triedOnlyParsingServerNameFromAlternate = false;

			server = "";

			// The bracketed server is removed here, so only three dash-separated portions remain
			// to be read.
			if (filename.StartsWith("("))
			{
				numPortionsExpected = 3;

				if (!filename.Contains(")"))
					throw new ArgumentException("Invalid format for filename parameter to SqlDb.BackupFileSpecification.ParseBackupFilename: no closing bracket for server name");

				server = filename.Substring(1, filename.IndexOf(")") - 1);
				filename = filename.Substring(server.Length+2);

				// GetBackupFilename writes server (local) with the default format, so the name
				// starts (local)-; the brackets are read as the alternate form and stripped, and
				// this restores them.
				if (server == "local")
					server = "(local)";
				if (filename.StartsWith("-"))
					filename = filename.Substring(1);
				
				triedOnlyParsingServerNameFromAlternate = true;
			}

			string[] portions = System.IO.Path.GetFileNameWithoutExtension(filename).Split('-');

			// Extra portions are ignored rather than rejected; a database named my-db shifts the
			// fields, so in SRV-my-db-<ts>-FULL the timestamp read is db and the parse fails
			// below.
			if (portions.Length < numPortionsExpected)
				throw new ArgumentException("Invalid format for filename parameter to SqlDb.BackupFileSpecification.ParseBackupFilename: not enough portions");

			int current = 0;

			if(!triedOnlyParsingServerNameFromAlternate)
				server				= portions[current++];

			database					= portions[current++];
			string dateTimeString		= portions[current++];
			string typeString			= portions[current++];

            server = server.Replace(INSTANCE_SEPARATOR, "\\");

			try
			{
				// A null provider means the current culture; a failure is rethrown as
				// ArgumentException so bad names surface as one exception type.
				backupDateTime	= DateTime.ParseExact(dateTimeString, DefaultBackupDateTimeFormat, null);
			}
			catch (Exception error)
			{
				throw new ArgumentException("Invalid format for filename parameter to SqlDb.BackupFileSpecification.ParseBackupFilename: cannot parse date/time portion", error);
			}

			if (typeString == FullBackupSpecifier)
			{
				type		= BackupType.Full;
				return;
			}

			if (typeString == DifferentialBackupSpecifier)
			{
				type		= BackupType.Differential;
				return;
			}

			if (typeString == TranLogBackupSpecifier)
			{
				type		= BackupType.TransactionLog;
				return;
			}
				
			throw new ArgumentException("Invalid format for filename parameter to SqlDb.BackupFileSpecification.ParseBackupFilename: unsupported BackupType specifier");

		}

		private string server;
		private string database;
		/// <summary>
		/// MaxValue means no start time was set; BackupStartDate then reports backupDateTime
		/// instead.
		/// </summary>
		private DateTime backupStartDate = DateTime.MaxValue;
		private DateTime backupDateTime;
		private BackupType type;
		private string path;

		public string Server
		{
			get { return server; }
		}
		public string Database
		{
			get { return database; }
		}
		public DateTime BackupDateTime
		{
			get { return backupDateTime; }
		}
		/// <summary>
		/// This date time represents the time that the database backup started.  It will be a millisecond before
		/// the BackupDateTime well after the fact, which timestamps the file when it is created, which can take
		/// minutes after the database backup started
		/// </summary>
		public DateTime BackupStartDate
		{
			get { return backupStartDate == DateTime.MaxValue ? backupDateTime : backupStartDate; }
			set { backupStartDate = value; }
		}
		public BackupType Type
		{
			get { return type; }
		}
		public string Path
		{
			// Null or empty gives empty; otherwise a trailing backslash is added, since a path
			// from GetDirectoryName usually lacks one and BackupFilename appends the name
			// directly.
			get { return path != null ? (path.Length > 0 && !path.EndsWith(@"\") ? path + @"\" : path) : ""; }
			set
			{
				if (!value.EndsWith(@"\"))
					path = value + @"\";
				else
					path = value;
			}
		}
		public string BackupFilename
		{
			// Rebuilt from the parsed fields rather than kept from the original string, so it
			// equals the file on disk only when the name round-trips through parse and format.
			get { return Path + GetBackupFilename(Server, Database, BackupDateTime, Type); }
		}

		public BackupFileSpecification(string server, string database, DateTime backupDateTime, BackupType type)
		{
			path				= "";
			this.server			= server;
			this.database		= database;
			this.backupDateTime	= backupDateTime;
			this.type			= type;
		}

		public BackupFileSpecification(string backupFilename)
		{
			string			path;
			string          server, database;
			DateTime        backupDateTime;	
			BackupType		type;

			ParseBackupFilename(backupFilename, out path, out server, out database,
				out backupDateTime, out type);

			this.path				= path;
			this.server				= server;
			this.database			= database;
			this.backupDateTime		= backupDateTime;
			this.type				= type;
		}

		/// <summary>
		/// Orders by file time stamp and then by start date. Anything that is not a
		/// BackupFileSpecification raises an ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			Comparer comparer = new Comparer(System.Globalization.CultureInfo.CurrentCulture);

			if (obj is BackupFileSpecification)
			{
				BackupFileSpecification other = obj as BackupFileSpecification;

				// Equal file times fall through to start times, which default to the file time
				// when none was set.
				int dateCompare = comparer.Compare(BackupDateTime, other.BackupDateTime);
				if (dateCompare != 0)
					return dateCompare;

				//If the bakcup date times are the same, order them by start date
				int startDateCompare = comparer.Compare(BackupStartDate, other.BackupStartDate);
				return startDateCompare;
			}

			else
				throw new ArgumentException("Object is not a BackupFileSpecification", "obj");
		}

	}
}
