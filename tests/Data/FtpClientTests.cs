using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelmeVio.Data.Ftp;
using Xunit;

namespace WelmeVio.Tests.Data
{
	/// <summary>
	/// Runs the FTP client against pyftpdlib (Debian package python3-pyftpdlib) serving a
	/// temporary folder on 127.0.0.1.
	/// </summary>
	public class FtpClientTests : IDisposable
	{
		private const string User = "backup";
		private const string Password = "s3cret";

		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-ftp-" + Guid.NewGuid().ToString("N"));
		private readonly LocalServerProcess m_server;
		private readonly int m_port;

		public FtpClientTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "served"));
			Directory.CreateDirectory(Path.Combine(m_root, "local"));

			m_port = LocalServerProcess.FreePort();

			m_server = new LocalServerProcess(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u {2} -P {3}", m_port, Path.Combine(m_root, "served"), User, Password)),
				m_port, "The FTP server", 100);
		}

		public void Dispose()
		{
			try
			{
				m_server.Dispose();
			}
			finally
			{
				Directory.Delete(m_root, true);
			}
		}

		[Fact]
		public void FileIsSentListedReceivedAndDeleted()
		{
			// As the FTP destination uploads a backup file: connect, log in, make the folder,
			// send, list, then read it back and delete it.
			string local = Path.Combine(m_root, "local", "backup.dat");
			byte[] content = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
			File.WriteAllBytes(local, content);

			FtpClient client = new FtpClient();
			client.Connect("127.0.0.1", m_port);
			try
			{
				client.Login(User, Password);
				client.ChangeCurrentFolder("/");
				client.CreateFolder("jobs");
				client.ChangeCurrentFolder("jobs");
				client.SendFile(local, "backup.dat");

				Assert.Equal(content, File.ReadAllBytes(Path.Combine(m_root, "served", "jobs", "backup.dat")));

				FtpItemInfo listed = client.GetFolderContents().Cast<FtpItemInfo>().Single();
				Assert.Equal("backup.dat", listed.Name);
				Assert.Equal(FtpItemType.File, listed.Type);
				Assert.Equal(content.Length, listed.Size);

				MemoryStream received = new MemoryStream();
				client.ReceiveFile("backup.dat", received);
				Assert.Equal(content, received.ToArray());

				client.DeleteFile("backup.dat");
				Assert.False(File.Exists(Path.Combine(m_root, "served", "jobs", "backup.dat")));
			}
			finally
			{
				client.Disconnect();
			}
		}

		[Fact]
		public void WrongPasswordAndMissingFileAreReplyErrors()
		{
			FtpClient client = new FtpClient();
			client.Connect("127.0.0.1", m_port);
			try
			{
				Assert.Throws<FtpReplyException>(() => client.Login(User, "wrong"));
				client.Login(User, Password);
				Assert.Throws<FtpReplyException>(() => client.ReceiveFile("nothere.dat", new MemoryStream()));
			}
			finally
			{
				client.Disconnect();
			}
		}
	}
}
