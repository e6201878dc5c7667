// Stands in for the WeOnlyDo SFTP client (WeOnlyDo.Client.SFTP, a commercial library no registry
// serves): the members the FTP destination's SFTP client calls, done by the served SSH.NET library.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Renci.SshNet;

namespace WeOnlyDo.Client
{
	public class SFTP
	{
		public enum TransferModes
		{
			Binary
		}

		public class AttributesArgs : EventArgs
		{
			public string Name { get; internal set; }
			public DateTime ModificationTime { get; internal set; }
			public long Size { get; internal set; }
		}

		public class ProgressArgs : EventArgs
		{
			public long Position { get; internal set; }
			public long Length { get; internal set; }
		}

		public delegate void AttributesDelegate(object Sender, AttributesArgs Args);
		public delegate void ProgressDelegate(object Sender, ProgressArgs Args);

		public event AttributesDelegate AttributesEvent;
		public event ProgressDelegate ProgressEvent;

		private SftpClient client;

		/// <summary>Kept as given; the stand-in asks for no key.</summary>
		public string LicenseKey { get; set; }

		/// <summary>Every call returns when its operation is done (the only mode here).</summary>
		public bool Blocking { get; set; } = true;

		public string Hostname { get; set; }
		public int Port { get; set; } = 22;
		public string Login { get; set; }
		public string Password { get; set; }

		/// <summary>SFTP moves bytes as they are; binary is the only mode.</summary>
		public TransferModes TransferMode { get; set; }

		/// <summary>The names the last ListNames found, one a line; a folder's ends with "/".</summary>
		public string ListItem { get; private set; } = string.Empty;

		public void Connect()
		{
			Disconnect(true);
			client = new SftpClient(Hostname, Port, Login ?? string.Empty, Password ?? string.Empty);
			client.Connect();
		}

		public void Disconnect(bool force)
		{
			if (client == null)
				return;
			try
			{
				if (client.IsConnected)
					client.Disconnect();
			}
			finally
			{
				client.Dispose();
				client = null;
			}
		}

		private SftpClient Session
		{
			get
			{
				if (client == null || !client.IsConnected)
					throw new InvalidOperationException("Not connected.");
				return client;
			}
		}

		/// <summary>Throws where the folder does not exist.</summary>
		public void ListDir(string path)
		{
			Session.ListDirectory(path).ToList();
		}

		public void MakeDir(string path)
		{
			Session.CreateDirectory(path.TrimEnd('/'));
		}

		public void ListNames(string path)
		{
			var names = new StringBuilder();
			foreach (var entry in Session.ListDirectory(path))
			{
				if (entry.Name == "." || entry.Name == "..")
					continue;
				names.Append(entry.Name).Append(entry.IsDirectory ? "/" : string.Empty).Append("\r\n");
			}
			ListItem = names.ToString();
		}

		/// <summary>Reports the entry through AttributesEvent.</summary>
		public void GetAttributes(string path)
		{
			var attributes = Session.GetAttributes(path);
			AttributesEvent?.Invoke(this, new AttributesArgs { Name = path, ModificationTime = attributes.LastWriteTime, Size = attributes.Size });
		}

		public void PutFile(string localFile, string remoteFile)
		{
			using (var source = File.OpenRead(localFile))
			{
				long length = source.Length;
				Session.UploadFile(source, remoteFile, true, uploaded => ProgressEvent?.Invoke(this, new ProgressArgs { Position = (long)uploaded, Length = length }));
			}
		}

		public void GetFile(Stream destination, string remoteFile)
		{
			Session.DownloadFile(remoteFile, destination, downloaded => ProgressEvent?.Invoke(this, new ProgressArgs { Position = (long)downloaded }));
		}

		public void Rename(string oldPath, string newPath)
		{
			Session.RenameFile(oldPath, newPath);
		}

		public void DeleteFile(string path)
		{
			Session.DeleteFile(path);
		}
	}
}
