using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Rsync;
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Rsync;
using Options = WelmeVio.Rsync.Options;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.BA.Engines
{
	/// <summary>
	/// The rsync engine's transfer (RsyncEngine.StepPerformBackup, behind its licence step) to an
	/// rsync server destination of the daemon kind: an rsync daemon on 127.0.0.1, on the port the
	/// destination names, serving a module over a local folder.
	/// </summary>
	[Collection("Settings directory")]
	public class RsyncTransferTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-rsync-" + Guid.NewGuid().ToString("N"));
		private readonly string m_source;
		private readonly string m_module;

		public RsyncTransferTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_source = System.IO.Path.Combine(m_root, "documents");
			m_module = System.IO.Path.Combine(m_root, "module");
			Directory.CreateDirectory(System.IO.Path.Combine(m_source, "letters"));
			Directory.CreateDirectory(m_module);
			File.WriteAllText(System.IO.Path.Combine(m_source, "notes.txt"), "notes to keep");
			File.WriteAllText(System.IO.Path.Combine(m_source, "letters", "a.txt"), string.Join("\n", Enumerable.Repeat("a letter line", 500)));
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// An rsync daemon on 127.0.0.1 at the port, serving the module folder as "backups"; its
		/// configuration is written in the folder given.
		/// </summary>
		internal static LocalServerProcess StartDaemon(string folder, string module, int port)
		{
			string config = System.IO.Path.Combine(folder, "rsyncd.conf");
			File.WriteAllText(config, "use chroot = no\n[backups]\npath = " + module + "\nread only = no\nuid = root\ngid = root\n");
			var start = new ProcessStartInfo("rsync", "--daemon --no-detach --address=127.0.0.1 --port=" + port + " --config=\"" + config + "\"");
			return new LocalServerProcess(start, port, "rsync --daemon", 100);
		}

		/// <summary>
		/// The engine's replicator over the destination's options, with the source folder as the
		/// one volume start path; gives the outcome and the exit code of the task.
		/// </summary>
		private Tuple<TreeReplicator.TaskOutcome, RsyncExitCode> Transfer(RsyncServer destination, string backupName, List<string> output)
		{
			Options options = new Options("rsyncjob");
			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(m_source, true, true));
			options.Selections = selections;
			options.DeleteFiles = true;
			options.CompareDestType = CompareDestType.Link;
			options.Verbose = true;
			options.UseVSS = false;
			options.Timeout = TimeSpan.FromHours(1);
			options.SetupPackagePaths(RsyncPackage.AvailableVersions.Newest);
			destination.SetDestinationSpecificOptions(options);

			var replicator = new RsyncReplicator(options);
			var outcome = Tuple.Create(TreeReplicator.TaskOutcome.Failed, RsyncExitCode.Success);
			ICygwinPath target = destination.GetRemotePath(Path.FromCygwinPath(destination.ConfiguredPath) / (Path.Component)backupName);
			replicator.Add(Path.FromString(m_source), target, new List<Path>(),
				(type, path, size, transferred, message) => { },
				(text, detailed) => { foreach (string line in text) output.Add(line); },
				() => { },
				(result, exitCode) => outcome = Tuple.Create(result, exitCode));
			replicator.Replicate();
			return outcome;
		}

		[Fact]
		public void AFolderIsSentToTheRsyncDaemonTheDestinationNames()
		{
			int port = LocalServerProcess.FreePort();
			var destination = new RsyncServer(new RsyncEngineCapabilities());
			destination.ServerType = RsyncServerTypeEnum.daemon;
			destination.HostName = "127.0.0.1";
			destination.Port = (uint)port;
			destination.UserName = string.Empty;
			destination.DestinationPath = "backups";

			var output = new List<string>();
			using (StartDaemon(m_root, m_module, port))
			{
				var outcome = Transfer(destination, "Backup 1", output);
				Assert.True(TreeReplicator.TaskOutcome.Succeeded == outcome.Item1, outcome.Item2 + "\n" + string.Join("\n", output));
			}
			string copy = System.IO.Path.Combine(m_module, "Backup 1");
			Assert.Equal("notes to keep", File.ReadAllText(System.IO.Path.Combine(copy, "notes.txt")));
			Assert.Equal(File.ReadAllText(System.IO.Path.Combine(m_source, "letters", "a.txt")), File.ReadAllText(System.IO.Path.Combine(copy, "letters", "a.txt")));

			// Nothing listens on the port any more: the task fails with rsync's exit code.
			output.Clear();
			var failed = Transfer(destination, "Backup 2", output);
			Assert.Equal(TreeReplicator.TaskOutcome.Failed, failed.Item1);
			Assert.Equal(RsyncExitCode.SocketIOError, failed.Item2);
		}
	}
}
