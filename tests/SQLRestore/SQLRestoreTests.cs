using System;
using System.IO;
using System.Linq;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using Xunit;

namespace WelmeVio.Tests.SQLRestore
{
	/// <summary>
	/// What the SQL restore wizard's steps rest on without a server: the backup files
	/// of a folder searched (the wizard's ServerSelectionContainer over MSSqlDb), the databases of a
	/// server found in their names, and the files a restore to a point in time needs picked.
	/// </summary>
	public class SQLRestoreTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "welmevio-sqlpit-" + Guid.NewGuid().ToString("N"));

		public SQLRestoreTests()
		{
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		private static readonly DateTime Day = new DateTime(2024, 3, 1);

		private string Backup(string server, string database, int hour, int minute, BackupType type)
		{
			string name = BackupFileSpecification.GetBackupFilename(server, database, Day.AddHours(hour).AddMinutes(minute), type);
			File.WriteAllText(Path.Combine(m_dir, name), "backup");
			return name;
		}

		[Fact]
		public void TheBackupsForAPointInTimeArePickedFromTheFullDiffAndLogBackupsOfTheDatabase()
		{
			string full = Backup("SRV", "sales", 10, 0, BackupType.Full);
			string log1 = Backup("SRV", "sales", 10, 30, BackupType.TransactionLog);
			string diff = Backup("SRV", "sales", 11, 0, BackupType.Differential);
			string log2 = Backup("SRV", "sales", 11, 30, BackupType.TransactionLog);
			string log3 = Backup("SRV", "sales", 12, 0, BackupType.TransactionLog);
			Backup("SRV", "master", 9, 0, BackupType.Full);
			Backup("SRV", "hr", 9, 0, BackupType.Full);
			Backup("OTHER", "stock", 9, 0, BackupType.Full);
			File.WriteAllText(Path.Combine(m_dir, "notes.txt"), "not a backup");

			var container = new global::SQLRestore.ServerSelectionContainer(new MSSqlDb());
			container.PointInTimeRestore.AddSearchDirectory(m_dir);

			// The server's databases but master; another server's are not offered.
			Assert.Equal(new[] { "hr", "sales" }, container.PointInTimeRestore.GetAvailableDatabaseNames("srv").OrderBy(n => n));

			BackupFileSpecification[] found = BackupFileSpecification.SearchDirectories(new[] { m_dir });
			Array.Sort(found);
			RestoreOptions chains = container.PointInTimeRestore.GetOptions("SRV", null, "sales", found);
			RestoreOption[] options = chains.Options;

			// A differential after log backups starts a second chain from the same full backup.
			Assert.Equal(2, options.Length);
			Assert.Equal(Day.AddHours(10), options[0].ProtectionFromTime);
			Assert.Equal(Day.AddHours(10).AddMinutes(29).AddSeconds(59), options[0].ProtectionToTime);
			Assert.Equal(new[] { full, log1 }, options[0][Day.AddHours(10).AddMinutes(15)].Select(s => Path.GetFileName(s.BackupFilename)));
			Assert.Equal(Day.AddHours(11), options[1].ProtectionFromTime);
			Assert.Equal(Day.AddHours(11).AddMinutes(59).AddSeconds(59), options[1].ProtectionToTime);
			// To 11:45: the full, the differential, the log before and the log holding that time.
			Assert.Equal(new[] { full, diff, log2, log3 }, options[1][Day.AddHours(11).AddMinutes(45)].Select(s => Path.GetFileName(s.BackupFilename)));
			// Outside a chain's window there is nothing to restore.
			Assert.Null(options[1][Day.AddHours(9)]);
			// The restore point picker's navigator gives the chain holding a time, none for a time
			// between chains unless the nearest is asked for.
			RestoreOptionsNavigator navigator = chains.CreateNavigator();
			Assert.Same(options[1], navigator[Day.AddHours(11).AddMinutes(45)]);
			Assert.Null(navigator[Day.AddHours(10).AddMinutes(45)]);
			Assert.Same(options[1], navigator.GetOptionForTime(Day.AddHours(10).AddMinutes(50), false));
			// A restore that fails outside SQL Server's own errors (here a time no backup of the
			// chain covers) reports why, not "Successful".
			var pair = new global::SQLRestore.SQLRestorePair(new MSSqlDb(), options[1], Day.AddHours(9));
			Assert.Equal(global::SQLRestore.RestoreResult.Failure, pair.Restore(new MSSqlBasicAuth("sa", "x")));
			Assert.NotEqual("Successful", pair.ResultMessage);
		}

		/// <summary>
		/// The wizard's restore type step with a server that can't be reached (a port on this
		/// machine nothing listens on): the connection test fails, so neither restore type can be
		/// chosen and the wizard can't go on.
		/// </summary>
		[Fact]
		public void AServerThatCannotBeReachedOffersNoRestoreType()
		{
			var container = new global::SQLRestore.ServerSelectionContainer(new MSSqlDb());
			container.ServerToRestore = "127.0.0.1," + LocalServerProcess.FreePort();
			using (var step = new global::SQLRestore.SQLStep2SelectBackupType(container))
			{
				step.WizardGotFocus(WelmeVio.Windows.Forms.Wizard.WizardAction.Next);
				Assert.False(Field<System.Windows.Forms.CheckBox>(step, "pointInTimeCheckBox").Enabled);
				Assert.False(Field<System.Windows.Forms.CheckBox>(step, "masterRestoreCheckBox").Enabled);
			}
		}

		/// <summary>
		/// The restore step's activity monitor shows the restore log the wizard keeps for the
		/// database being restored (its DBRestoreProgress) in the activity's detail display.
		/// </summary>
		[Fact]
		public void TheRestoreLogOfADatabaseShowsInItsActivityDetail()
		{
			var container = new global::SQLRestore.ServerSelectionContainer(new MSSqlDb());
			object progress = Field<object>(container, "progress");
			WelmeVio.Activities.ActivityCollection activity = new WelmeVio.Activities.ActivityCollection("root", "SQL restore").AddActivityCollection("SRVsales", "sales");
			progress.GetType().GetMethod("StartDB").Invoke(progress, new object[] { activity, "" });
			using (var panel = new WelmeVio.BA.Activities.Controls.ActivityDetailPanel())
			{
				panel.BindToActivity(activity);
				var log = panel.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => c.Controls.Cast<System.Windows.Forms.Control>()).OfType<System.Windows.Forms.RichTextBox>().Single();
				Assert.Equal("Restoring sales...", log.Text.Trim());
			}
		}

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
		}
	}
}
