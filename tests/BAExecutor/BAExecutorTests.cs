using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Config;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Tests.BA.Jobs;
using Xunit;

namespace WelmeVio.Tests.BAExecutor
{
	/// <summary>
	/// A console beside the service, in a domain of its own: it keeps jobs and destination checks
	/// in the service's BA daemon over IPC, as the console and the ManualLauncher do.
	/// </summary>
	public class ExecutorJobClient : MarshalByRefObject
	{
		public void Connect()
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
			SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
			SettingsBase.UseServer = true;
		}

	}

	[Collection("Settings directory")]
	public class BAExecutorTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-executor-" + Guid.NewGuid().ToString("N"));

		public BAExecutorTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static string ExecutorFolder()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(BAExecutorTests).Assembly.Location), "..", "..", "..", "..", "src", "BAExecutorWinApp", "bin", "Debug", "net48"));
		}

		/// <summary>
		/// The executor's temporary folder in its data folder (its DataPath setting, else the program's
		/// folder in the common application data; a test's own data path in this process is not the
		/// executor's), created as an installation has it.
		/// </summary>
		private static string ExecutorTempPath()
		{
			string dataPath = ConfigHelper.GetProperty(ConfigHelper.DefaultConfigGroup, "DataPath",
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrineRex"));
			return Directory.CreateDirectory(Path.Combine(dataPath, "temp")).FullName;
		}

		/// <summary>The executor started as its users start it; its exit code and output.</summary>
		private static Tuple<int, string> RunExecutor(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(ExecutorFolder(), "BAExecutorWinApp.exe") + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
			};
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process executor = Process.Start(start))
			{
				Task<string> error = executor.StandardError.ReadToEndAsync();
				string output = executor.StandardOutput.ReadToEnd();
				Assert.True(executor.WaitForExit(120000));
				return Tuple.Create(executor.ExitCode, output + error.Result);
			}
		}

		/// <summary>
		/// The service and a console beside it; the service's working folder is the executor's,
		/// where it starts BAExecutorWinApp.exe from, as from the installation folder.
		/// </summary>
		private static T WithService<T>(Func<BAServiceWithClient, ExecutorJobClient, T> test)
		{
			string folder = Environment.CurrentDirectory;
			Environment.CurrentDirectory = ExecutorFolder();
			AppDomain domain = AppDomain.CreateDomain("Console", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				using (BAServiceWithClient service = new BAServiceWithClient())
				{
					ExecutorJobClient client = (ExecutorJobClient)domain.CreateInstanceAndUnwrap(typeof(ExecutorJobClient).Assembly.FullName, typeof(ExecutorJobClient).FullName);
					client.Connect();
					return test(service, client);
				}
			}
			finally
			{
				AppDomain.Unload(domain);
				Environment.CurrentDirectory = folder;
			}
		}

		[Fact]
		public void WithoutArgumentsItPrintsItsUsageAndFails()
		{
			Tuple<int, string> run = RunExecutor("");
			Assert.Equal(1, run.Item1);
			Assert.Contains("Error: Not enough arguments.", run.Item2);
			Assert.Contains("<job key>.<job sequence>", run.Item2);

			// A recovery needs its id and an existing settings file: checked before anything starts.
			run = RunExecutor("r 7 \"" + Path.Combine(Path.GetTempPath(), "no-such-selections.json") + "\"");
			Assert.Equal(1, run.Item1);
			Assert.Contains("not found", run.Item2);
		}

		/// <summary>
		/// "cs" keeps the user's culture in CultureInfo.json in the temporary folder, where the
		/// Web API's settings read it, without the service and without a window.
		/// </summary>
		[Fact]
		public void CultureCommandStoresTheUsersCulture()
		{
			string file = ExecutorTempPath() + "CultureInfo.json";
			File.Delete(file);

			Tuple<int, string> run = RunExecutor("cs");

			Assert.Equal(0, run.Item1);
			Assert.True(File.Exists(file), run.Item2);
			Assert.Contains(CultureInfo.CurrentCulture.Name, File.ReadAllText(file));
		}

		/// <summary>
		/// "wl" posts the installation's usage facts to the web logging URL, a setting pointed at a
		/// listener on 127.0.0.1 here, and logs the id the service answers with.
		/// </summary>
		[Fact]
		public void WebLoggingPostsToTheConfiguredUrl()
		{
			int port = LocalServerProcess.FreePort();
			string url = "http://127.0.0.1:" + port + "/logging/";
			IWritableRegistryConfigHelper registry = ConfigHelper.RegistryOnly;
			string id = new Random().Next(1000, 9999).ToString();
			string body = null;
			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				Task serve = Task.Run(() =>
				{
					HttpListenerContext context = listener.GetContext();
					using (StreamReader reader = new StreamReader(context.Request.InputStream))
						body = reader.ReadToEnd();
					byte[] answer = Encoding.UTF8.GetBytes("SUCCESS " + id);
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				});
				registry.SetProperty(ConfigHelper.DefaultConfigGroup, "WebLoggingQuery.BaseURL", url);
				// The installation's temporary folder, where the executor reads the Exchange facts from.
				ExecutorTempPath();
				// Mono keeps the registry in files it writes later: written now, for the executor.
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BasicPreferences.BaseKey))
					key.Flush();
				try
				{
					string[] titles = null;
					Tuple<int, string> run = WithService((service, client) =>
					{
						Tuple<int, string> ended = RunExecutor("wl");
						titles = service.Host.LogTitles();
						return ended;
					});
					Assert.Equal(0, run.Item1);
					Assert.True(serve.Wait(1000), run.Item2);
					// Its window closes itself once the logging is done: the program ends without an error.
					Assert.DoesNotContain(titles, t => t.StartsWith("Exception in the program"));
				}
				finally
				{
					registry.DeleteProperty(ConfigHelper.DefaultConfigGroup, "WebLoggingQuery.BaseURL");
				}
			}

			Assert.Contains("version=", body);
			Assert.Contains("&backups=", body);
			Assert.Contains("&incidents=", body);
			Assert.Contains("Logged web info: returned id=" + id, File.ReadAllText(WelmeVio.Logging.EventLog.LogFileName("PrineRexAlternate")));
		}

		/// <summary>
		/// Recovery runs only in the edition Software.Instance.IsKamino names; in this one the
		/// executor stops with exit code 1 before reading the selections.
		/// </summary>
		[Fact]
		public void RecoveryStopsOutsideItsEdition()
		{
			string selections = Path.Combine(root, "selections.json");
			File.WriteAllText(selections, "{\"CatalogueId\":\"1\",\"Selections\":[]}");
			Assert.False(WelmeVio.Software.Software.Instance.IsKamino);

			Tuple<int, string> run = WithService((service, client) => RunExecutor("r 7 \"" + selections + "\""));

			Assert.Equal(1, run.Item1);
		}
	}
}
