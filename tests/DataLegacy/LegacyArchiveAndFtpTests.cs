using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelmeVio.Data.Legacy.Ftp;
using WelmeVio.Data.Legacy.Zip;
using Xunit;

namespace WelmeVio.Tests.DataLegacy
{
	public class LegacyArchiveAndFtpTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-legacy-" + Guid.NewGuid().ToString("N"));

		public LegacyArchiveAndFtpTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "src", "sub"));
			File.WriteAllText(Path.Combine(m_root, "src", "a.txt"), string.Concat(Enumerable.Repeat("legacy ", 300)));
			File.WriteAllText(Path.Combine(m_root, "src", "sub", "b.txt"), "bravo");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void QuickZipZipsAFolderFlatAndUnzipsIt()
		{
			// Without preserved paths the files of the subfolders land at the archive's root.
			string zip = Path.Combine(m_root, "out.zip");
			QuickZip.Zip(zip, true, true, false, Path.Combine(m_root, "src", "*"));

			string restored = Path.Combine(m_root, "restored");
			QuickZip.Unzip(zip, restored, "*");

			Assert.Equal(File.ReadAllText(Path.Combine(m_root, "src", "a.txt")), File.ReadAllText(Path.Combine(restored, "a.txt")));
			Assert.Equal("bravo", File.ReadAllText(Path.Combine(restored, "b.txt")));
		}

		[Fact]
		public void ZipCommentWithAccentsKeepsTheArchiveReadable()
		{
			// The comment's length is stored in bytes; an accented letter takes more than one.
			string zip = Path.Combine(m_root, "commented.zip");
			QuickZip.Zip(zip, true, true, false, Path.Combine(m_root, "src", "*"));
			new ZipArchive(new WelmeVio.Data.Legacy.FileSystem.DiskFile(zip)).Comment = "Sauvegarde d\u00e9j\u00e0 faite";

			Assert.Equal("Sauvegarde d\u00e9j\u00e0 faite", new ZipArchive(new WelmeVio.Data.Legacy.FileSystem.DiskFile(zip)).Comment);
			string restored = Path.Combine(m_root, "restored");
			QuickZip.Unzip(zip, restored, "*");
			Assert.Equal("bravo", File.ReadAllText(Path.Combine(restored, "b.txt")));
		}

		[Fact]
		public void GZippedFileIsStandardGzip()
		{
			// Written through the legacy gzip file system, read by the framework's GZipStream;
			// then a framework gzip read back through the legacy one.
			string gz = Path.Combine(m_root, "a.txt.gz");
			WelmeVio.Data.Legacy.FileSystem.AbstractFile source = new WelmeVio.Data.Legacy.FileSystem.DiskFile(Path.Combine(m_root, "src", "a.txt"));
			WelmeVio.Data.Legacy.GZip.GZippedFile zipped = new WelmeVio.Data.Legacy.GZip.GZippedFile(new WelmeVio.Data.Legacy.FileSystem.DiskFile(gz));
			source.CopyTo(zipped, true);

			using (System.IO.Compression.GZipStream reader = new System.IO.Compression.GZipStream(File.OpenRead(gz), System.IO.Compression.CompressionMode.Decompress))
			using (StreamReader text = new StreamReader(reader))
				Assert.Equal(File.ReadAllText(Path.Combine(m_root, "src", "a.txt")), text.ReadToEnd());

			string other = Path.Combine(m_root, "b.txt.gz");
			using (System.IO.Compression.GZipStream writer = new System.IO.Compression.GZipStream(File.Create(other), System.IO.Compression.CompressionMode.Compress))
			using (StreamWriter text = new StreamWriter(writer))
				text.Write("framework gzip");

			using (Stream read = new WelmeVio.Data.Legacy.GZip.GZippedFile(new WelmeVio.Data.Legacy.FileSystem.DiskFile(other)).OpenRead())
			using (StreamReader text = new StreamReader(read))
				Assert.Equal("framework gzip", text.ReadToEnd());
		}

		[Fact]
		public void LegacyClientSendsAndReceivesAFile()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			Directory.CreateDirectory(Path.Combine(m_root, "served"));
			Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u legacy -P pw", port, Path.Combine(m_root, "served")))
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			});
			server.BeginErrorReadLine();
			server.BeginOutputReadLine();
			try
			{
				WaitForPort(port);

				FtpClient client = new FtpClient();
				client.Connect("127.0.0.1", port);
				client.Login("legacy", "pw");
				client.SendFile(Path.Combine(m_root, "src", "a.txt"), "a.txt");
				MemoryStream received = new MemoryStream();
				client.ReceiveFile("a.txt", received);
				client.Disconnect();

				Assert.Equal(File.ReadAllBytes(Path.Combine(m_root, "src", "a.txt")), received.ToArray());
			}
			finally
			{
				server.Kill();
				server.WaitForExit(5000);
			}
		}

		private static void WaitForPort(int port)
		{
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}

			throw new InvalidOperationException("The FTP server did not start.");
		}
	}
}
