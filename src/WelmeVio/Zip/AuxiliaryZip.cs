using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace WelmeVio.Zip
{
	/// <summary>
	/// The auxiliary archive kept beside a backup zip (its name plus Extension): it holds what
	/// does not fit the backup zip's headers, such as the store of long NTFS streams.
	/// </summary>
	public static class AuxiliaryZip
	{
		public const string Extension = ".aux";
	}

	public static class AuxiliaryZipItem
	{
		public enum ItemTypeEnum
		{
			LongNTFSStore = 0,
		}

		/// <summary>
		/// The entry name of an item in the auxiliary archive.
		/// </summary>
		public static string EntryName(ItemTypeEnum itemType)
		{
			return itemType.ToString();
		}
	}

	/// <summary>
	/// Builds the auxiliary archive of a backup: its items are written to files in a work
	/// directory, and Close packs those that hold data into the archive.
	/// </summary>
	public class AuxiliaryZipWrite : IDisposable
	{
		private readonly string workDirectory;
		private bool closed;

		public AuxiliaryZipWrite(string zipFilename, bool inTemporaryDirectory)
		{
			string directory = inTemporaryDirectory ? System.IO.Path.GetTempPath() : System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(zipFilename));
			FullPath = System.IO.Path.Combine(directory, System.IO.Path.GetFileName(zipFilename) + AuxiliaryZip.Extension);
			workDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
			Directory.CreateDirectory(workDirectory);
		}

		public string FullPath { get; private set; }

		public string Filename
		{
			get { return System.IO.Path.GetFileName(FullPath); }
		}

		/// <summary>
		/// The work file an item is written to.
		/// </summary>
		public string GetFullpathOfItem(AuxiliaryZipItem.ItemTypeEnum itemType)
		{
			return System.IO.Path.Combine(workDirectory, AuxiliaryZipItem.EntryName(itemType));
		}

		private IEnumerable<AuxiliaryZipItem.ItemTypeEnum> ItemsWithData
		{
			get
			{
				return Enum.GetValues(typeof(AuxiliaryZipItem.ItemTypeEnum)).Cast<AuxiliaryZipItem.ItemTypeEnum>()
					.Where(item => File.Exists(GetFullpathOfItem(item)) && new FileInfo(GetFullpathOfItem(item)).Length > 0);
			}
		}

		/// <summary>
		/// True when no item holds data, so there is no auxiliary archive to keep.
		/// </summary>
		public bool IsEmpty
		{
			get { return !ItemsWithData.Any(); }
		}

		public void Close()
		{
			if (closed)
				return;
			closed = true;
			if (IsEmpty)
				return;
			using (var zip = new ZipOutputStream(File.Create(FullPath)))
			{
				foreach (AuxiliaryZipItem.ItemTypeEnum item in ItemsWithData)
				{
					zip.PutNextEntry(new ZipEntry(AuxiliaryZipItem.EntryName(item)));
					using (FileStream data = File.OpenRead(GetFullpathOfItem(item)))
						data.CopyTo(zip);
					zip.CloseEntry();
				}
			}
		}

		public void CopyToStream(Stream stream)
		{
			using (FileStream aux = File.OpenRead(FullPath))
				aux.CopyTo(stream);
		}

		/// <summary>
		/// Deletes the work files of the items.
		/// </summary>
		public void CleanUp()
		{
			if (Directory.Exists(workDirectory))
				Directory.Delete(workDirectory, true);
		}

		public void Delete()
		{
			if (File.Exists(FullPath))
				File.Delete(FullPath);
		}

		public void Dispose()
		{
			CleanUp();
		}
	}

	/// <summary>
	/// Reads the auxiliary archive of a backup being restored: an item is unpacked to a temporary
	/// file the first time it is asked for.
	/// </summary>
	public class AuxiliaryZipRead : IDisposable
	{
		private readonly string fullPath;
		private readonly string workDirectory;

		public AuxiliaryZipRead(string fullPath)
		{
			this.fullPath = fullPath;
			workDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
		}

		public string GetFullpathOfItem(AuxiliaryZipItem.ItemTypeEnum itemType)
		{
			string itemPath = System.IO.Path.Combine(workDirectory, AuxiliaryZipItem.EntryName(itemType));
			if (!File.Exists(itemPath))
			{
				Directory.CreateDirectory(workDirectory);
				using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(fullPath))
				{
					ZipEntry entry = zip.GetEntry(AuxiliaryZipItem.EntryName(itemType));
					if (entry == null)
						throw new FileNotFoundException("The auxiliary archive holds no " + itemType + ".", fullPath);
					using (Stream data = zip.GetInputStream(entry))
					using (FileStream item = File.Create(itemPath))
						data.CopyTo(item);
				}
			}
			return itemPath;
		}

		public void Dispose()
		{
			if (Directory.Exists(workDirectory))
				Directory.Delete(workDirectory, true);
		}
	}

	/// <summary>
	/// What a tape gets in place of the auxiliary archive when a backup has none: an empty zip
	/// whose comment marks it, so the tape layout stays the same.
	/// </summary>
	public static class DummyAuxZipForTape
	{
		private static readonly byte[] Marker = Encoding.ASCII.GetBytes("DUMMY AUXILIARY ZIP");

		private static byte[] Content
		{
			get
			{
				using (var content = new MemoryStream())
				{
					content.Write(HeaderSignature.EndOfCentralDirectoryRecord, 0, 4);
					content.Write(new byte[16], 0, 16);
					content.Write(BitConverter.GetBytes((ushort)Marker.Length), 0, 2);
					content.Write(Marker, 0, Marker.Length);
					return content.ToArray();
				}
			}
		}

		public static void CopyToStream(Stream stream)
		{
			byte[] content = Content;
			stream.Write(content, 0, content.Length);
		}

		public static bool CheckIsDummy(Stream stream)
		{
			byte[] content = Content;
			byte[] read = new byte[content.Length + 1];
			int count = 0, n;
			while (count < read.Length && (n = stream.Read(read, count, read.Length - count)) > 0)
				count += n;
			return count == content.Length && read.Take(count).SequenceEqual(content);
		}

		public static bool CheckIsValidZip(string path)
		{
			try
			{
				using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
					return zip.TestArchive(false);
			}
			catch (ICSharpCode.SharpZipLib.Zip.ZipException)
			{
				return false;
			}
		}
	}
}
