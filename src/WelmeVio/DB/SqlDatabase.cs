/*
 * Pairs a server with a database name and fetches the database status lazily on the first read of
 * Status, using the configurable SqlTimeout.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.DB
{
	[Serializable]
	public class SqlDatabase
	{
		[StaticSetting]
		static int SqlTimeout = 30;

		private ISqlServer server;
		public ISqlServer Server { get { return server; } }

		private DatabaseStatus status = null;
		public DatabaseStatus Status
		{
			get
			{
				// The result is cached after the first query, so later reads never refresh the
				// status.
				if (status == null)
					status = server.GetDatabaseStatus(name, SqlTimeout);

				return status;
			}
		}

		private string name;
		public string Name { get { return name; } }

		static SqlDatabase()
		{
			// set the static settings
			StaticSettings.Load(typeof(SqlDatabase));
		}
		public SqlDatabase(ISqlServer server, string databaseName)
		{
			this.server = server;
			this.name = databaseName;
		}

	}
}
