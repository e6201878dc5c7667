using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.EssentialBusinessServer.Console.ObjectModel;
using PrineRexEBSAddIn;
using WelmeVio.BA.EBS;
using WelmeVio.Preferences;
using WelmeVio.Tests.ManualLauncher;
using WelmeVio.Tests.PrineRex;
using Xunit;

namespace WelmeVio.Tests.EBSAddIn
{
	/// <summary>
	/// Points the data of the application domain it is made in (settings, jobs, logs) at the
	/// test's folder.
	/// </summary>
	public class DomainDataPath : MarshalByRefObject
	{
		public void Set(string path)
		{
			BasicPreferences.DiagnosticsPath = path;
		}
	}

	/// <summary>
	/// The Essential Business Server console's side, in an application domain whose base folder is
	/// the add-in's installation folder: it loads the add-in page and shows its content as the
	/// console does, one line a row: group, row name, cells, and the tasks shown for the row.
	/// </summary>
	public class EBSConsoleHost : MarshalByRefObject
	{
		private PrineRexEBSAddinPage page;

		public string Load()
		{
			page = new PrineRexEBSAddinPage();
			PageContent<EBSBackupJob> content = (PageContent<EBSBackupJob>)page.Content;
			return page.Name + " | " + string.Join(", ", content.Columns.Select(c => c.Header)) + " | " + string.Join(", ", content.Tasks.Select(t => t.Name));
		}

		public string[] Rows()
		{
			PageContent<EBSBackupJob> content = (PageContent<EBSBackupJob>)page.Content;
			content.Provider.Refresh();
			List<string> rows = new List<string>();
			foreach (KeyValuePair<ListGroup<EBSBackupJob>, ReadOnlyCollection<EBSBackupJob>> group in content.Groupings.DefaultGrouping.Group(content.Provider.Items))
			{
				foreach (EBSBackupJob job in group.Value)
				{
					rows.Add(group.Key.Name + " | " + content.Provider.IdOf(job) + " | "
						+ string.Join(" | ", content.Columns.Select(c => Convert.ToString(c.GetValue(job))))
						+ " | " + string.Join(", ", content.Tasks.Where(t => t.GetCondition(job) == TaskCondition.Enabled).Select(t => t.Name))
						+ " | " + string.Join(" / ", content.GetDetails(job).SelectMany(column => column).SelectMany(detail => new[] { detail.Name }.Concat(detail))));
				}
			}
			return rows.ToArray();
		}

		/// <summary>
		/// Runs a task of the page for the named job's row, as the console does when the task is
		/// clicked; returns what the task showed: the text of its message box, or the title of any
		/// other window (each closed at once), or null.
		/// </summary>
		public string RunTask(string taskName, string jobName)
		{
			PageContent<EBSBackupJob> content = (PageContent<EBSBackupJob>)page.Content;
			EBSBackupJob job = content.Provider.Items.Single(j => j.JobName == jobName);
			string shown = null;
			Thread watcher = new Thread(delegate()
			{
				DateTime until = DateTime.Now.AddSeconds(60);
				while (shown == null && DateTime.Now < until)
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).ToArray())
					{
						FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
						shown = text != null ? (string)text.GetValue(form) : "window: " + form.Text;
						form.BeginInvoke(new MethodInvoker(form.Close));
					}
					Thread.Sleep(100);
				}
			});
			watcher.Start();
			content.Tasks.Single(t => t.Name == taskName).Run(job);
			watcher.Join();
			return shown;
		}

		/// <summary>
		/// The rows a server registered at the given address lists: each row's kind and job name.
		/// </summary>
		public string[] JobsOfServerAt(string address)
		{
			return new EBSServerInstance(Guid.NewGuid(), "Registered server", IPAddress.Parse(address)).FetchJobs().Select(j => j.GetType().Name + ": " + j.JobName).ToArray();
		}

		public void Close()
		{
			page.Dispose();
		}
	}

	[Collection("Settings directory")]
	public class EBSAddInTests
	{
		private static AppDomain NewDomain(string name, string dataPath, string applicationBase = null)
		{
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			if (applicationBase != null)
				setup.ApplicationBase = applicationBase;
			AppDomain domain = AppDomain.CreateDomain(name, null, setup);
			CreateIn<DomainDataPath>(domain).Set(dataPath);
			return domain;
		}

		/// <summary>
		/// Made from the test assembly's file, so a domain whose base folder is elsewhere finds it
		/// and the library beside it.
		/// </summary>
		private static T CreateIn<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName);
		}

		/// <summary>
		/// Starts the service, keeps a manual job in it from the PrineRex console, loads the add-in
		/// page in the EBS console and hands them on (console, job name, job key). The data of
		/// every domain and the add-in's installation folder are in a temporary folder, deleted
		/// after.
		/// </summary>
		private static void WithAddInAndAJob(Action<EBSConsoleHost, string, string> test)
		{
			string folder = Path.Combine(Path.GetTempPath(), "ebs-addin-" + Guid.NewGuid().ToString("N"));
			string installation = Path.Combine(folder, "installation");
			string data = Path.Combine(folder, "data");
			Directory.CreateDirectory(installation);
			// the launch-console task takes its icon from the PrineRex console beside the add-in
			File.Copy(typeof(EBSAddInTests).Assembly.Location, Path.Combine(installation, "prinerex.exe"));

			AppDomain serviceDomain = NewDomain("PrineRexService", data);
			AppDomain jobsDomain = NewDomain("PrineRexConsole", data);
			AppDomain ebsDomain = NewDomain("EBSConsole", data, installation);
			PrineRexServiceHost host = CreateIn<PrineRexServiceHost>(serviceDomain);
			EBSConsoleHost console = null;
			try
			{
				host.Start();
				JobConsole jobs = CreateIn<JobConsole>(jobsDomain);
				jobs.Connect();
				string name = "EBS test " + Guid.NewGuid().ToString("N");
				string key = jobs.AddManualJob(name);

				console = CreateIn<EBSConsoleHost>(ebsDomain);
				Assert.Equal("PrineRex | Job Name, Last Result, Run Status, Method, Destination, Scheme | Edit addin configuration, Launch console, Run job now, View HTML report, Monitor running job", console.Load());
				test(console, name, key);
			}
			finally
			{
				if (console != null)
					console.Close();
				host.Kill();
				AppDomain.Unload(jobsDomain);
				AppDomain.Unload(ebsDomain);
				// the service domain stays loaded (see PrineRexServiceTests)
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ConsoleLoadsTheAddInPageAndListsTheServiceJobs()
		{
			WithAddInAndAJob((console, name, key) =>
			{
				// the service's job under the management server's group, its cells, the tasks the
				// console offers for it, and its details
				string row = Assert.Single(console.Rows(), r => r.Contains(name));
				Assert.Equal("EBS Management Server Jobs | 127.0.0.1." + key + " | " + name + " | <Unknown> | Not running | Dummy engine | Local directory | Backups run only when started by hand"
					+ " | Edit addin configuration, Launch console, Run job now | Latest Report / <No report available>", row);
			});
		}

		/// <summary>
		/// Clicked when the job is no longer running (it has just finished), the monitor task finds
		/// no activity of the job in the service: the page says so in a message box, and no
		/// monitor form shows.
		/// </summary>
		[Fact]
		public void MonitoringAJobThatIsNotRunningSaysWhyInsteadOfShowingTheMonitor()
		{
			WithAddInAndAJob((console, name, key) =>
			{
				console.Rows();
				Assert.Equal("Failed to monitor this activity. The job may not have started yet, or it may have just finished.", console.RunTask("Monitor running job", name));
			});
		}

		/// <summary>
		/// A server registered with an address of its own is asked at that address on the add-in's
		/// TCP channel (here a listener that hangs up, so the server's row is the error of not
		/// reaching it), not the service on this machine over IPC.
		/// </summary>
		[Fact]
		public void ARegisteredServerIsAskedAtItsAddressNotTheLocalService()
		{
			WithAddInAndAJob((console, name, key) =>
			{
				IPAddress address = Dns.GetHostAddresses("").First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
				TcpListener listener = new TcpListener(address, EBSRemoteTcpRemotingConfiguration.Instance.TcpChannelPort);
				listener.Start();
				try
				{
					Task<TcpClient> asked = listener.AcceptTcpClientAsync();
					asked.ContinueWith(t => t.Result.Close(), TaskContinuationOptions.OnlyOnRanToCompletion);
					string row = Assert.Single(console.JobsOfServerAt(address.ToString()));
					Assert.StartsWith("EBSBackupJobError: ", row);
					Assert.True(asked.IsCompleted);
				}
				finally
				{
					listener.Stop();
				}
			});
		}
	}
}
