using System;
using System.IO;
using System.Linq;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using Xunit;

namespace WelmeVio.Tests.DB
{
	/// <summary>
	/// The SQL restore wizard's search (080's SingleDatabaseOptionsControl): the backup files the
	/// SQL destination wrote into a folder, named by BackupFileSpecification, are parsed back and
	/// chained into restore options (a full backup, its differential, the logs after it), and the
	/// option for a point in time names the files to restore. No SQL Server is here to read each
	/// file's start time, so the search's own chaining step (GetOptions) takes the files found,
	/// each starting at its name's time.
	/// </summary>
	public class PointInTimeRestoreTests : IDisposable
	{
		private const string Server = "127.0.0.1";
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "welmevio-sqlpit-" + Guid.NewGuid().ToString("N"));
		private static readonly DateTime Monday = new DateTime(2024, 1, 1, 12, 0, 0);

		public PointInTimeRestoreTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		private string Write(string server, string database, double hours, BackupType type)
		{
			string name = BackupFileSpecification.GetBackupFilename(server, database, Monday.AddHours(hours), type);
			File.WriteAllText(Path.Combine(m_folder, name), "backup");
			return name;
		}

		[Fact]
		public void ThePointInTimeTakesTheFullBackupItsDifferentialAndTheLogsUpToIt()
		{
			Write(Server, "Sales", -1, BackupType.TransactionLog);	// before any full backup: no use
			string full = Write(Server, "Sales", 0, BackupType.Full);
			string log1 = Write(Server, "Sales", 1, BackupType.TransactionLog);
			Write(Server, "Sales", 2, BackupType.TransactionLog);
			string diff = Write(Server, "Sales", 3, BackupType.Differential);
			string log4 = Write(Server, "Sales", 4, BackupType.TransactionLog);
			string log5 = Write(Server, "Sales", 5, BackupType.TransactionLog);
			Write(Server, "Stock", 4, BackupType.Full);
			Write("OTHERHOST", "Sales", 4, BackupType.Full);
			File.WriteAllText(Path.Combine(m_folder, "readme.txt"), "not a backup");

			var search = new PointInTimeRestore();
			search.AddSearchDirectory(m_folder);
			Assert.Equal(new[] { "sales", "stock" }, search.GetAvailableDatabaseNames(Server).OrderBy(n => n));

			BackupFileSpecification[] found = BackupFileSpecification.SearchDirectories(search.SearchDirectories);
			RestoreOptionsNavigator navigator = search.GetOptions(Server, new MSSqlIntegratedAuth(), "Sales", found).CreateNavigator();
			// the full with its logs, then the differential after its logs starts a second chain
			Assert.Equal(2, navigator.Count);

			RestoreOption option = navigator.GetOptionForTime(Monday.AddHours(4.5), false);
			Assert.Equal(Monday.AddHours(3), option.ProtectionFromTime);
			Assert.Equal(new[] { full, diff, log4, log5 }, option[Monday.AddHours(4.5)].Select(f => Path.GetFileName(f.BackupFilename)));

			RestoreOption first = navigator.GetOptionForTime(Monday.AddHours(0.5), true);
			Assert.Equal(new[] { full, log1 }, first[Monday.AddHours(0.5)].Select(f => Path.GetFileName(f.BackupFilename)));
			// past its last log the chain can't reach
			Assert.Null(first[Monday.AddHours(2.5)]);
			Assert.Null(navigator.GetOptionForTime(Monday.AddHours(6), true));
		}
	}
}
