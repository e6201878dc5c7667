using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Config;
using WelmeVio.Ralledex;
using WelmeVio.Ralledex.Api;
using WelmeVio.RalledexDestination;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.RalledexDestinationTests
{
	/// <summary>
	/// The Ralledex container layer over a destination, as the program joins it at start, talking
	/// to a Ralledex service on 127.0.0.1 that a listener here plays: each command line it gets is
	/// kept and answered as the test says.
	/// </summary>
	[Collection("Settings directory")]
	public class RalledexDestinationTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-ralledex-" + Guid.NewGuid().ToString("N"));
		private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<string> m_commands = new List<string>();
		private Func<string, string> m_answer = command => "success=1\n";

		public RalledexDestinationTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			Directory.CreateDirectory(m_root);
			m_listener.Start();
			ConfigHelper.RegistryOnly.SetProperty("Ralledex", "ServicePort", ((IPEndPoint)m_listener.LocalEndpoint).Port);
			ConfigHelper.RegistryOnly.SetProperty("Ralledex", "OperationProgressCheckInterval", 10);
			// the free space under the folder, which bounds a container's size, is read through Windows
			ConfigHelper.RegistryOnly.SetProperty("Ralledex", "MaxVirtualSizeGB", 1000);
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			m_listener.Stop();
			Directory.Delete(m_root, true);
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient client = m_listener.AcceptTcpClient())
					using (NetworkStream stream = client.GetStream())
					{
						string command = new StreamReader(stream).ReadLine();
						lock (m_commands)
							m_commands.Add(command);
						byte[] answer = Encoding.UTF8.GetBytes(m_answer(command));
						stream.Write(answer, 0, answer.Length);
					}
				}
			}
			catch (Exception)
			{
				// the listener stopped with the test
			}
		}

		private string[] Commands()
		{
			lock (m_commands)
				return m_commands.Select(c => c.Split(' ')[0]).ToArray();
		}

		/// <summary>
		/// A new container for a local folder destination, as the destination check makes it: the
		/// file system is created with the destination's settings (the defaults its part registered
		/// for local folders, the default size, the password of the enabled layer), its disk image is created and connected, and, since the image's
		/// volume can't be formatted without Windows, the image is deleted again and the file
		/// system detached.
		/// </summary>
		[Fact]
		public void AContainerIsCreatedWithTheDestinationsSettingsAndUndoneWhenItsDiskCannotBeFormatted()
		{
			var inner = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			inner.DestinationPath = m_root;
			var destination = new RalledexDestination.RalledexDestination(inner);
			Assert.Equal(WelmeVio.Ralledex.Api.Encryption.AES256, destination.Encryption);
			Assert.Equal(Compression.LZMA, destination.Compression);
			destination.Enabled = true;
			destination.Password = "container secret";

			bool imageCreated = false;
			string location = null;
			m_answer = command =>
			{
				if (command.StartsWith(RalledexCommandNames.Create + " "))
				{
					location = command.Split('"')[1];
					return "success=1\nfsid=5\n";
				}
				if (command.StartsWith(RalledexCommandNames.GetAttributes))
					return "success=1\nfsid=5\nfsstatus=1\nlogicalquota=107374182400\n";
				if (command.StartsWith(RalledexCommandNames.CreateVDImage))
					imageCreated = true;
				if (command.StartsWith(RalledexCommandNames.ListVDImages) && imageCreated)
					return "success=1\ntotal=1\nfsid=5\nlocation=\"" + location + "\"\nvdimgname=PrineRexDestination\nconnected=1\nvolumeGuid={0c1b4fd2-8a3e-4e57-9c43-4f1f7cb1d5a1}\n";
				return "success=1\n";
			};

			Assert.False(destination.EnsureFSExists());

			Assert.Equal(new[] { "--create", "--get", "--listvdimg", "--get", "--createvdimg", "--connectvdimg", "--listvdimg", "--deletevdimg", "--listvdimg", "--disconnectvdimg", "--detach" }, Commands());
			string create = m_commands[0];
			Assert.StartsWith(m_root, location.Replace('\\', '/'));
			Assert.EndsWith("Data", location);
			Assert.Contains(" compression=lzma", create);
			Assert.Contains(" encryption=aes256", create);
			Assert.Contains(" logicalquota=100 password=container secret", create);
			Assert.EndsWith("fsid=5 vdimgname=\"PrineRexDestination\"", m_commands[9]);
		}

		/// <summary>
		/// A container that the service can't make or mount fails the destination's mount, so a
		/// backup doesn't go on without it.
		/// </summary>
		[Fact]
		public void TheMountFailsWhereTheContainerCannotBeMounted()
		{
			var inner = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			inner.DestinationPath = m_root;
			var destination = new RalledexDestination.RalledexDestination(inner);
			destination.Enabled = true;
			m_answer = command => "success=0\nerror=-3\n";

			Assert.False(destination.Actions.Mount().Success);
		}

		/// <summary>
		/// An existing container is attached with its password (a wrong one is told apart from
		/// other failures), checked and, where it needs it, repaired until the service reports it
		/// healthy; with no service running, attaching fails with the service's error.
		/// </summary>
		[Fact]
		public void AContainerIsAttachedWithItsPasswordAndRepairedBeforeUse()
		{
			string container = Path.Combine(m_root, "Data");
			var health = new Queue<string>(new[] { "3", "4", "4", "1" });
			m_answer = command =>
			{
				if (command.StartsWith(RalledexCommandNames.Attach))
					return command.EndsWith("password=right") ? "success=1\nfsid=7\n" : "success=0\nerror=-6\n";
				if (command.StartsWith(RalledexCommandNames.GetAttributes))
					return command.Contains("fsid=7") ? "success=1\nfsid=7\nfsstatus=" + health.Dequeue() + "\n" : "success=0\nerror=-3\n";
				return "success=1\n";
			};

			var wrong = Assert.Throws<ExternalException>(() => RalledexDestinationHelper.Default.AttachFileSystem(container, new FsAttributes { Password = "wrong" }));
			Assert.Equal(RalledexErrorCodes.ERROR_INVALID_PASSWORD, wrong.ErrorCode);

			IFsId fsId = RalledexDestinationHelper.Default.AttachFileSystem(container, new FsAttributes { Password = "right" });
			Assert.Equal(7, fsId.Id);
			Assert.Equal(new[] { "--get", "--attach", "--get", "--attach", "--get", "--check", "--get", "--get", "--get" }, Commands());
			Assert.Equal("--check fsid=7 repair full", m_commands[5]);
			Assert.Empty(health);

			m_listener.Stop();
			var notRunning = Assert.Throws<InvalidOperationException>(() => RalledexDestinationHelper.Default.AttachFileSystem(container, new FsAttributes { Password = "right" }));
			Assert.Contains(RalledexErrorCodes.ErrorMessage("-17"), notRunning.Message);
		}

		/// <summary>
		/// On a removable disk the layer is on by default; a user who switched it off finds it off
		/// when the options are shown again.
		/// </summary>
		[Fact]
		public void TheOptionsShownAgainKeepTheLayerTheUserSwitchedOff()
		{
			var destination = new RalledexDestination.RalledexDestination(new QuikStorDriveForImaging(new EngineCapabilities(), new DummyEngine()));
			Assert.True(destination.Enabled);
			using (var options = new RalledexDestinationOptionsControl(destination))
			{
				options.LoadMe();
				options.Controls.Find("chkDeduplication", true).OfType<System.Windows.Forms.CheckBox>().Single().Checked = false;
				options.SaveMe();
			}

			using (var options = new RalledexDestinationOptionsControl(destination))
			{
				options.LoadMe();
				Assert.False(options.Controls.Find("chkDeduplication", true).OfType<System.Windows.Forms.CheckBox>().Single().Checked);
			}
			Assert.False(destination.Enabled);
		}
	}
}
