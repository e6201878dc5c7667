using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WelmeVio.Tests.UpdateService
{
	/// <summary>
	/// The update service in an AppDomain of its own, sent its custom commands as the service
	/// control manager sends them.
	/// </summary>
	public class UpdateServiceHost : MarshalByRefObject
	{
		private object service;
		private MethodInfo onCustomCommand;

		public void Create(string servicePath)
		{
			Type type = Assembly.LoadFrom(servicePath).GetType("PrineRexUpdateService.PrineRexUpdateService");
			service = Activator.CreateInstance(type);
			onCustomCommand = type.GetMethod("OnCustomCommand", BindingFlags.Instance | BindingFlags.NonPublic);
		}

		/// <summary>Sends the command; answers the type of what it threw, or null.</summary>
		public string Command(int command)
		{
			try
			{
				onCustomCommand.Invoke(service, new object[] { command });
				return null;
			}
			catch (TargetInvocationException ex)
			{
				return ex.InnerException.GetType().FullName;
			}
		}

		public string[] LogLines(string marker)
		{
			string file = WelmeVio.Logging.EventLog.LogFileName("PrineRexAlternate");
			int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
			return File.ReadAllLines(file).Where(l => l.Contains("[" + pid + "]")).SkipWhile(l => !l.Contains(marker)).ToArray();
		}

		public void Mark(string marker)
		{
			WelmeVio.Logging.EventLog.AlternateLog("UpdateServiceTest", marker);
		}
	}

	public class UpdateServiceTests
	{
		private static string ServicePath()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(UpdateServiceTests).Assembly.Location), "..", "..", "..", "..", "src", "PrineRexUpdateService", "bin", "Debug", "net48", "PrineRexUpdateService.exe"));
		}

		/// <summary>
		/// An unknown command is only logged. The migrate command first stops the PrineRex service
		/// through the service control manager, which Mono does not have: the migration stops
		/// there, before anything is migrated or the keys are upgraded.
		/// </summary>
		[Fact]
		public void MigrateCommandStopsTheBAServiceFirst()
		{
			AppDomain domain = AppDomain.CreateDomain("UpdateService", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				UpdateServiceHost host = (UpdateServiceHost)domain.CreateInstanceAndUnwrap(typeof(UpdateServiceHost).Assembly.FullName, typeof(UpdateServiceHost).FullName);
				host.Create(ServicePath());
				string marker = "update service test " + Guid.NewGuid().ToString("N");
				host.Mark(marker);

				Assert.Null(host.Command(129));
				Assert.Equal(typeof(NotImplementedException).FullName, host.Command(128));

				string[] lines = host.LogLines(marker);
				Assert.Contains(lines, l => l.EndsWith("PrineRexUpdateService: Unknown command: 129"));
				Assert.Contains(lines, l => l.EndsWith("Migrate: Starting migration"));
				Assert.DoesNotContain(lines, l => l.Contains("Performing migration") || l.Contains("UpgradeKeys"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
