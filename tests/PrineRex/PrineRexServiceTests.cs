using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging;
using WelmeVio.PrineRex.Services;
using WelmeVio.Runtime.Remoting;
using Xunit;

namespace WelmeVio.Tests.PrineRex
{
	/// <summary>
	/// The service process of the test: an AppDomain of its own that runs the service worker, as
	/// the PrineRexService program does in OnStart.
	/// </summary>
	public class PrineRexServiceHost : MarshalByRefObject, IStoppableService
	{
		private int stopCalls;

		public void Start()
		{
			PrineRexService.CreateInstance(this);
		}

		public void Kill()
		{
			PrineRexService worker = PrineRexService.GetInstance();
			if (worker != null)
				worker.Kill();
			RemotingConfigurationEx.CleanupChannels();
		}

		/// <summary>Ends the settings daemon under the worker, as a daemon that died would.</summary>
		public void KillSettingsDaemon()
		{
			PrineRexService.GetInstance().SettingsCommandDaemon.Kill();
		}

		public bool HasWorker
		{
			get { return PrineRexService.GetInstance() != null; }
		}

		public int StopCalls
		{
			get { return stopCalls; }
		}

		void IStoppableService.Stop()
		{
			Interlocked.Increment(ref stopCalls);
		}
	}

	/// <summary>
	/// A program beside the service, in an AppDomain of its own: it reaches the daemons over IPC.
	/// </summary>
	public class PrineRexServiceClient : MarshalByRefObject
	{
		private StandardLoggingDaemonProxy log;
		private SettingsDaemonProxy settings;

		public void Connect()
		{
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			StandardLoggingDaemonProxy.UseServer = true;
			log = StandardLoggingDaemonProxy.GetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
			settings = SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
		}

		public bool SettingsAlive
		{
			get { return settings.CheckIsAlive(); }
		}

		public bool LoggingAlive
		{
			get { return log.CheckIsAlive(); }
		}

		public string[] LogTitles(string title)
		{
			log.AddEvent(ErrorLevel.Warning.ToString(), "ServiceTest", title, "", "", null, null, "");
			return log.GetCurrentEntries(2000).Cast<StandardLogEntry>().Select(e => e.EventTitle).ToArray();
		}
	}

	[Collection("Settings directory")]
	public class PrineRexServiceTests
	{
		private static T CreateIn<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		private static AppDomain NewDomain(string name)
		{
			return AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
		}

		[Fact]
		public void ServiceWorkerOffersItsDaemonsOverIpcUntilKilled()
		{
			AppDomain serviceDomain = NewDomain("PrineRexService");
			AppDomain clientDomain = NewDomain("ServiceClient");
			AppDomain lateClientDomain = null;
			PrineRexServiceHost host = CreateIn<PrineRexServiceHost>(serviceDomain);
			try
			{
				host.Start();
				PrineRexServiceClient client = CreateIn<PrineRexServiceClient>(clientDomain);
				client.Connect();

				Assert.True(client.SettingsAlive);
				Assert.True(client.LoggingAlive);
				string title = "From a client " + Guid.NewGuid().ToString("N");
				string[] titles = client.LogTitles(title);
				Assert.Contains(title, titles);
				Assert.Contains("Run started", titles);

				// Stopped from outside, the worker ends its daemons and leaves the service to the
				// service control manager.
				host.Kill();
				Assert.False(host.HasWorker);
				Assert.Equal(0, host.StopCalls);

				lateClientDomain = NewDomain("LateServiceClient");
				PrineRexServiceClient lateClient = CreateIn<PrineRexServiceClient>(lateClientDomain);
				lateClient.Connect();
				Assert.False(lateClient.SettingsAlive);
				Assert.False(lateClient.LoggingAlive);
			}
			finally
			{
				host.Kill();
				AppDomain.Unload(clientDomain);
				if (lateClientDomain != null)
					AppDomain.Unload(lateClientDomain);
				// the service domain stays loaded: the BA daemon's notification service leaves a domain of
				// its own behind (its SafeInstance), and Mono waits for ever to unload the service's domain then
			}
		}

		[Fact]
		public void DaemonThatDiesEndsTheWorkerAndStopsTheService()
		{
			AppDomain serviceDomain = NewDomain("PrineRexService");
			PrineRexServiceHost host = CreateIn<PrineRexServiceHost>(serviceDomain);
			try
			{
				host.Start();
				host.KillSettingsDaemon();

				// the worker looks at its daemons every 5 seconds
				DateTime until = DateTime.Now.AddSeconds(20);
				while (host.HasWorker && DateTime.Now < until)
					Thread.Sleep(200);

				Assert.False(host.HasWorker);
				Assert.Equal(1, host.StopCalls);
			}
			finally
			{
				host.Kill();
			}
		}
	}
}
