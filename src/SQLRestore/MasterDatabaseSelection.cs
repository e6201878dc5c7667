/*
 * Holds a master database backup's file name and shows it as the backup time and server that
 * BackupFileSpecification parses.
 */
using WelmeVio;
using WelmeVio.DB;

namespace SQLRestore
{
	public class MasterDatabaseSelection
	{
		private string filename;
		public string Filename
		{
			get
			{
				return filename;
			}
		}

		public MasterDatabaseSelection(string filename)
		{
			this.filename = filename;
		}

		public override string ToString()
		{
			// The file name is parsed again on every call.
			BackupFileSpecification bfs = new BackupFileSpecification(filename);
            return $"{bfs.BackupDateTime} - {bfs.Server}";
		}
	}
}
