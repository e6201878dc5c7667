using System;
using System.IO;
using System.Linq;
using WelmeVio.Daemons;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using Xunit;

namespace WelmeVio.Tests.Core
{
	/// <summary>
	/// Runs in an AppDomain of its own, as a program of the suite: the logging daemon started
	/// and the proxy pointed at it, then the program's logging.
	/// </summary>
	public class LoggingProgram : MarshalByRefObject
	{
		public StandardLogEntry[] LogAndReadBack(string dataPath, out string[] logFiles)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			StandardLoggingCommandDaemon daemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
			StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(daemon));
			StandardLoggingDaemonProxy.UseServer = true;
			try
			{
				EventLog.LogError(ErrorLevel.Warning, "LogTest", "W01", "Disk nearly full", new IOException("No space left"), "C: has 1% free\n\tcleanup needed");
				EventLog.LogEvent(EventLevel.Info, "LogTest", "Backup started");
				logFiles = StandardLoggingDaemonProxy.GetInstance().GetLogFiles();
				return StandardLoggingDaemonProxy.GetInstance().GetCurrentEntries(10).Cast<StandardLogEntry>().ToArray();
			}
			finally
			{
				daemon.Kill();
			}
		}
	}

	public class LoggingTests
	{
		[Fact]
		public void LoggedEntriesAreWrittenAndReadBackThroughTheLoggingDaemon()
		{
			string dataPath = Path.Combine(Path.GetTempPath(), "hcore-log-" + Guid.NewGuid().ToString("N"));
			AppDomain domain = AppDomain.CreateDomain("LoggingProgram", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				LoggingProgram program = (LoggingProgram)domain.CreateInstanceAndUnwrap(typeof(LoggingProgram).Assembly.FullName, typeof(LoggingProgram).FullName);
				string[] logFiles;
				StandardLogEntry[] entries = program.LogAndReadBack(dataPath, out logFiles);

				Assert.Equal(2, entries.Length);
				StandardLogEntry warning = entries[0];
				Assert.Equal("Warning", warning.Level);
				Assert.Equal("LogTest", warning.EventCategory);
				Assert.Equal("W01", warning.ErrorNumber);
				Assert.Equal("Disk nearly full", warning.EventTitle);
				Assert.Equal("C: has 1% free\n\tcleanup needed", warning.EventDescription);
				Assert.True(warning.IsException);
				Assert.Equal("No space left", warning.ExceptionMessage);
				Assert.Equal("Backup started", entries[1].EventTitle);
				Assert.True(entries[1].ID > warning.ID);
				Assert.StartsWith(dataPath, Assert.Single(logFiles));
			}
			finally
			{
				AppDomain.Unload(domain);
				if (Directory.Exists(dataPath))
					Directory.Delete(dataPath, true);
			}
		}

		[Fact]
		public void AlternateLogMovesAFullFileAside()
		{
			AlternateLog log = new AlternateLog("hcore-alternate-" + Guid.NewGuid().ToString("N"), 100);
			try
			{
				log.Log("First", new string('x', 150));
				log.Log("Second", "after the move");

				Assert.Contains("Second: after the move", File.ReadAllText(log.LogFileName));
				Assert.DoesNotContain("First", File.ReadAllText(log.LogFileName));
				Assert.Contains("First: " + new string('x', 150), File.ReadAllText(log.LogFileName + ".old"));
			}
			finally
			{
				File.Delete(log.LogFileName);
				File.Delete(log.LogFileName + ".old");
			}
		}
	}
}
