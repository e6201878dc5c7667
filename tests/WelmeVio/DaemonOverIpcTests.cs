using System;
using System.Linq;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using Xunit;

namespace WelmeVio.Tests.Core
{
	/// <summary>
	/// The service side of the test: another AppDomain that runs the standard logging daemon and
	/// offers its invoker on an IPC channel, as the service does.
	/// </summary>
	public class LoggingDaemonHost : MarshalByRefObject
	{
		public void Start(string channelName)
		{
			StandardLoggingCommandDaemon.CreateInstanceAndStart();
			RemotingConfigurationEx.SetupRemotingServerIpcChannels(channelName);
			StandardLoggingDaemonInvoker.RegisterRemotingService();
		}

		public void Stop()
		{
			StandardLoggingCommandDaemon.GetInstance().Kill();
			RemotingConfigurationEx.CleanupChannels();
		}

		public string DomainName
		{
			get { return AppDomain.CurrentDomain.FriendlyName; }
		}
	}

	public class DaemonOverIpcTests
	{
		[Fact]
		public void CommandSentToTheDaemonOverIpcIsAnsweredByTheService()
		{
			string channelName = "hcoretest_" + Guid.NewGuid().ToString("N");
			AppDomain serviceDomain = AppDomain.CreateDomain("LoggingService", null, AppDomain.CurrentDomain.SetupInformation);
			LoggingDaemonHost host = (LoggingDaemonHost)serviceDomain.CreateInstanceAndUnwrap(typeof(LoggingDaemonHost).Assembly.FullName, typeof(LoggingDaemonHost).FullName);
			bool useServer = StandardLoggingDaemonProxy.UseServer;
			try
			{
				host.Start(channelName);
				string baseUrl = RemotingConfigurationEx.SetupRemotingClientIpcChannels(channelName);
				StandardLoggingDaemonInvoker.RegisterRemotingClient(baseUrl);
				StandardLoggingDaemonProxy.UseServer = true;
				StandardLoggingDaemonProxy proxy = StandardLoggingDaemonProxy.GetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));

				string title = "Sent over IPC " + channelName;
				proxy.AddEvent(ErrorLevel.Error.ToString(), "IpcTest", title, "from the client", "E17", new InvalidOperationException("failed"), null, "job-1");
				StandardLogEntry entry = proxy.GetCurrentEntries(10).Cast<StandardLogEntry>().Single(e => e.EventTitle == title);

				Assert.True(proxy.CheckIsAlive());
				// A command that fails in the service fails the same way for the caller.
				Assert.Throws<MissingMethodException>(() => proxy.Invoke(new ParameterizedStandardLoggingDaemonCommand("NoSuchMethod")));
				Assert.Equal("Error", entry.Level);
				Assert.Equal("E17", entry.ErrorNumber);
				Assert.Equal("job-1", entry.Context);
				Assert.Equal(typeof(InvalidOperationException).FullName, entry.ExceptionName);

				// Once the service is gone the proxy reports a server it cannot reach.
				host.Stop();
				AppDomain.Unload(serviceDomain);
				serviceDomain = null;
				Assert.Empty(proxy.GetCurrentEntries(10));
				Assert.False(proxy.CheckIsAlive());
			}
			finally
			{
				StandardLoggingDaemonProxy.UseServer = useServer;
				RemotingConfigurationEx.CleanupChannels(channelName);
				if (serviceDomain != null)
				{
					host.Stop();
					AppDomain.Unload(serviceDomain);
				}
			}
		}
	}
}
