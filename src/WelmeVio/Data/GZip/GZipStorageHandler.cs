using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip.Compression;

using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Storage;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.GZip
{
	/// <summary>
	/// The storage handler of a gzip file: one handler per file, shared by the items open on it.
	/// A gzip file holds one member (or, when AllowMultipleFiles is set, several one after the
	/// other), each a header, deflated data and a footer (CRC32 and size).
	/// </summary>
	internal sealed class GZipStorageHandler : StorageHandler
	{
		private static HybridDictionary mg_handlers = new HybridDictionary();
		private static bool mg_allowMultipleFiles;

		public static GZipStorageHandler GetStorageHandler(FileSystemEventsSession session, AbstractFile gzipFile)
		{
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");

			GZipStorageHandler handler = null;

			lock (mg_handlers.SyncRoot)
			{
				WeakReference weakRef = mg_handlers[gzipFile] as WeakReference;
				if (weakRef != null)
					handler = weakRef.Target as GZipStorageHandler;

				if (handler == null)
				{
					mg_handlers.Remove(gzipFile);
					handler = new GZipStorageHandler(gzipFile);
					mg_handlers.Add(gzipFile, new WeakReference(handler));
				}
			}

			handler.Refresh(session);
			return handler;
		}

		/// <summary>
		/// Whether the members after the first one are read as more files.
		/// </summary>
		public static bool AllowMultipleFiles
		{
			get { return mg_allowMultipleFiles; }
			set { mg_allowMultipleFiles = value; }
		}

		private GZipStorageHandler(AbstractFile gzipFile)
			: base(gzipFile)
		{
		}

		public GZipStorageItemHandlerToken GetItemToken(string fullName)
		{
			return new GZipStorageItemHandlerToken(GetItem(fullName, false) as GZipStorageItemHandler);
		}

		public GZipStorageItemHandlerToken GetRootItemToken()
		{
			return new GZipStorageItemHandlerToken(GetItem(Path.DirectorySeparatorChar.ToString(), true) as GZipStorageItemHandler);
		}

		/// <summary>
		/// The first file of the gzip file; when it holds none and create is set, the file of the
		/// name the gzip file stands for ("data.tar" for "data.tar.gz"), not created yet.
		/// </summary>
		public GZipStorageItemHandlerToken GetFirstItemToken(bool create)
		{
			StorageItemHandler first = GetFirstItem();
			if (first == null)
			{
				if (!create)
					return null;

				first = GetItem(Path.DirectorySeparatorChar + DefaultFileName(MainFile.Name), false);
			}

			return new GZipStorageItemHandlerToken(first as GZipStorageItemHandler);
		}

		internal static string DefaultFileName(string gzipName)
		{
			string lower = gzipName.ToLowerInvariant();
			if (lower.EndsWith(".tgz"))
				return gzipName.Substring(0, gzipName.Length - 4) + ".tar";

			if (lower.EndsWith(".gz"))
				return gzipName.Substring(0, gzipName.Length - 3);

			return gzipName;
		}

		protected override Storage CreateStorage(AbstractFile file)
		{
			return new GZipStorage(this, file);
		}

		protected override StorageItemHandler CreateItemHandler(StorageItem item)
		{
			return new GZipStorageItemHandler(this, item as GZipStorageItem);
		}

		protected override StorageItemHandler CreateItemHandler(string fullName, bool exists)
		{
			return new GZipStorageItemHandler(this, fullName, exists);
		}

		protected override StorageItemHandler CreateRootItemHandler()
		{
			return new GZipStorageItemHandler(this);
		}
	}

	internal sealed class GZipStorageItemHandlerToken : StorageItemHandlerToken
	{
		public GZipStorageItemHandlerToken(GZipStorageItemHandler itemHandler)
			: base(itemHandler)
		{
		}

		public GZipStorageItemHandler GZipItemHandler
		{
			get { return this.ItemHandler as GZipStorageItemHandler; }
		}
	}

	/// <summary>
	/// A file of a gzip file: its header fields, and its data read through the inflater and
	/// written through the deflater, with the CRC32 and size kept for the footer.
	/// </summary>
	internal sealed class GZipStorageItemHandler : StorageItemHandler
	{
		private bool m_rootFolder;
		private ChecksumStream m_writeChecksum;
		private long m_writtenSize;

		public GZipStorageItemHandler(GZipStorageHandler handler, GZipStorageItem item)
			: base(handler, item)
		{
		}

		public GZipStorageItemHandler(GZipStorageHandler handler, string fullName, bool exists)
			: base(handler, exists)
		{
			if (fullName == null)
				throw new ArgumentNullException("fullName");

			if (fullName.Length == 0)
				throw new ArgumentException("The fullName cannot be empty.", "fullName");

			this.m_item = new GZipStorageItem(fullName);
		}

		public GZipStorageItemHandler(GZipStorageHandler handler)
			: base(handler, true)
		{
			this.m_item = new GZipStorageItem(Path.DirectorySeparatorChar.ToString());
			this.m_item.State = StorageItemState.UpToDate;
			m_rootFolder = true;
		}

		public GZipStorageItem GZipItem
		{
			get { return (GZipStorageItem)this.Item; }
		}

		public override bool IsFolder
		{
			get { return m_rootFolder; }
		}

		public override bool IsRootFolder
		{
			get { return m_rootFolder; }
		}

		public string Comment
		{
			get { return GZipItem.Comment; }
			set
			{
				if (GZipItem.Comment != value)
				{
					GZipItem.Comment = value ?? string.Empty;
					RequiresUpdate();
				}
			}
		}

		public byte[] ExtraHeader
		{
			get { return GZipItem.ExtraHeader; }
		}

		public bool IsTextFile
		{
			get { return GZipItem.IsTextFile; }
			set
			{
				if (GZipItem.IsTextFile != value)
				{
					GZipItem.IsTextFile = value;
					RequiresUpdate();
				}
			}
		}

		public DateTime LastWriteDateTime
		{
			get { return GZipItem.LastWriteDateTime; }
			set
			{
				if (GZipItem.LastWriteDateTime != value)
				{
					GZipItem.LastWriteDateTime = value;
					RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// The uncompressed size, as the footer keeps it (modulo 4 GB).
		/// </summary>
		public long Size
		{
			get { return GZipItem.UncompressedSize; }
		}

		protected override bool FullNameTooLong(string path, string name)
		{
			return false;
		}

		/// <summary>
		/// The stored data is the deflated data, then the footer; it is inflated and its CRC32
		/// checked against the footer once read through.
		/// </summary>
		protected override Stream OnPreparingReadStream(Stream stream)
		{
			WindowStream compressed = new WindowStream(stream, 0, GZipItem.CompressedSize);
			CompressedStream inflating = new CompressedStream(compressed, CompressionMethod.Deflated, CompressionLevel.Normal);
			return base.OnPreparingReadStream(new ChecksumStream(inflating, ChecksumType.CRC32, (int)GZipItem.Crc32));
		}

		protected override Stream OnPreparingWriteStream(Stream stream)
		{
			CompressedStream deflating = new CompressedStream(new WindowStream(stream, -1), CompressionMethod.Deflated, CompressionLevel.Normal);
			deflating.Transient = true;
			m_writeChecksum = new ChecksumStream(deflating, ChecksumType.CRC32);
			m_writtenSize = 0;
			return base.OnPreparingWriteStream(m_writeChecksum);
		}

		protected override void OnWritingToStream(NotifyStream stream, DataNotifyStreamArgs args)
		{
			m_writtenSize += args.Count;
			base.OnWritingToStream(stream, args);
		}

		/// <summary>
		/// The deflater has flushed when the stream closes; the footer takes the CRC32 and size.
		/// </summary>
		protected override void OnClosingWriteStream(NotifyStream stream, Stream storageStream)
		{
			if (m_writeChecksum != null)
			{
				GZipItem.Crc32 = (uint)m_writeChecksum.Checksum;
				GZipItem.UncompressedSize = m_writtenSize;
				GZipItem.CompressedSize = storageStream.Position - this.Item.Location.Offset - this.Item.Location.HeaderSize;
				m_writeChecksum = null;
			}

			base.OnClosingWriteStream(stream, storageStream);
		}
	}

	/// <summary>
	/// A member of a gzip file (RFC 1952): the header with its optional name, comment and extra
	/// field, the deflated data, and the footer with the CRC32 and the size.
	/// </summary>
	internal sealed class GZipStorageItem : StorageItem
	{
		private const byte FlagText = 0x01;
		private const byte FlagHeaderCrc = 0x02;
		private const byte FlagExtra = 0x04;
		private const byte FlagName = 0x08;
		private const byte FlagComment = 0x10;

		private string m_fullName;

		public GZipStorageItem()
		{
			Comment = string.Empty;
			ExtraHeader = new byte[0];
			LastWriteDateTime = DateTime.Now;
		}

		public GZipStorageItem(string fullName)
			: this()
		{
			m_fullName = fullName;
		}

		/// <summary>
		/// The name in the header; a member stored without one is named after the gzip file
		/// ("data.tar" for "data.tar.gz"), once the item belongs to its storage.
		/// </summary>
		public override string FullName
		{
			get
			{
				if (m_fullName == null && Location.Storage != null)
					return Path.DirectorySeparatorChar + GZipStorageHandler.DefaultFileName(Location.Storage.Handler.MainFile.Name);

				return m_fullName;
			}
			set { m_fullName = value; }
		}

		public string Comment { get; set; }

		public byte[] ExtraHeader { get; set; }

		public bool IsTextFile { get; set; }

		public DateTime LastWriteDateTime { get; set; }

		public uint Crc32 { get; set; }

		public long UncompressedSize { get; set; }

		/// <summary>
		/// The size of the deflated data, without the footer.
		/// </summary>
		public long CompressedSize { get; set; }

		public override long CurrentHeaderSize
		{
			get
			{
				using (MemoryStream header = new MemoryStream())
					return WriteHeader(header);
			}
		}

		/// <summary>
		/// Reads the header at the source's position; 0 at the end of the file.
		/// </summary>
		public override long ReadHeader(Stream source)
		{
			long start = source.Position;
			int id1 = source.ReadByte();
			if (id1 == -1)
				return 0;

			int id2 = source.ReadByte();
			int method = source.ReadByte();
			if (id1 != 0x1F || id2 != 0x8B)
				throw new InvalidGZipStructureException("The gzip signature was not found.", null);

			if (method != 8)
				throw new InvalidGZipStructureException("The gzip data is not deflated.", null);

			BinaryReader reader = new BinaryReader(new TransientStream(source));
			byte flags = reader.ReadByte();
			uint mtime = reader.ReadUInt32();
			reader.ReadByte();
			reader.ReadByte();

			IsTextFile = (flags & FlagText) != 0;
			LastWriteDateTime = mtime == 0 ? DateTime.MinValue : WelmeVio.Data.Utils.Dates.Dates.FromUnixDateTime(mtime);
			ExtraHeader = (flags & FlagExtra) != 0 ? reader.ReadBytes(reader.ReadUInt16()) : new byte[0];

			string name = (flags & FlagName) != 0 ? ReadZeroTerminated(reader) : null;
			Comment = (flags & FlagComment) != 0 ? ReadZeroTerminated(reader) : string.Empty;

			if ((flags & FlagHeaderCrc) != 0)
				reader.ReadUInt16();

			m_fullName = string.IsNullOrEmpty(name) ? null : Path.DirectorySeparatorChar + name;
			long headerSize = source.Position - start;

			ReadFooterFields(source, start + headerSize);
			return headerSize;
		}

		/// <summary>
		/// Finds the footer of the member that starts its data at dataStart: the data is inflated
		/// up to its end, and the CRC32 and size that follow are read. The source is left where
		/// it was.
		/// </summary>
		private void ReadFooterFields(Stream source, long dataStart)
		{
			long position = source.Position;
			try
			{
				source.Position = dataStart;
				CompressedSize = MeasureDeflatedData(source);
				source.Position = dataStart + CompressedSize;

				BinaryReader reader = new BinaryReader(new TransientStream(source));
				Crc32 = reader.ReadUInt32();
				UncompressedSize = reader.ReadUInt32();
			}
			finally
			{
				source.Position = position;
			}
		}

		private static long MeasureDeflatedData(Stream source)
		{
			Inflater inflater = new Inflater(true);
			byte[] input = new byte[65536];
			byte[] output = new byte[65536];
			long consumed = 0;

			while (!inflater.IsFinished)
			{
				if (inflater.IsNeedingInput)
				{
					int read = source.Read(input, 0, input.Length);
					if (read == 0)
						throw new InvalidGZipStructureException("The gzip data ends before its end of stream.", null);

					inflater.SetInput(input, 0, read);
					consumed += read;
				}

				inflater.Inflate(output);
			}

			return consumed - inflater.RemainingInput;
		}

		private static string ReadZeroTerminated(BinaryReader reader)
		{
			MemoryStream bytes = new MemoryStream();
			byte b;
			while ((b = reader.ReadByte()) != 0)
				bytes.WriteByte(b);

			return Encoding.GetEncoding(28591).GetString(bytes.ToArray());
		}

		/// <summary>
		/// Moves past the deflated data; its size is returned.
		/// </summary>
		public override long SkipData(Stream source)
		{
			source.Seek(CompressedSize, SeekOrigin.Current);
			return CompressedSize;
		}

		public override long ReadFooter(Stream source)
		{
			source.Seek(8, SeekOrigin.Current);
			return 8;
		}

		public override long WriteHeader(Stream dest)
		{
			MemoryStream header = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(header);

			string name = FullName.TrimStart(Path.DirectorySeparatorChar);
			byte flags = FlagName;
			if (IsTextFile) flags |= FlagText;
			if (ExtraHeader.Length > 0) flags |= FlagExtra;
			if (Comment.Length > 0) flags |= FlagComment;

			writer.Write((byte)0x1F);
			writer.Write((byte)0x8B);
			writer.Write((byte)8);
			writer.Write(flags);
			writer.Write(LastWriteDateTime == DateTime.MinValue ? 0u : WelmeVio.Data.Utils.Dates.Dates.ToUnixDateTime(LastWriteDateTime));
			writer.Write((byte)0);
			writer.Write((byte)(Environment.OSVersion.Platform == PlatformID.Unix ? 3 : 0));

			if (ExtraHeader.Length > 0)
			{
				writer.Write((ushort)ExtraHeader.Length);
				writer.Write(ExtraHeader);
			}

			Encoding latin1 = Encoding.GetEncoding(28591);
			writer.Write(latin1.GetBytes(name));
			writer.Write((byte)0);

			if (Comment.Length > 0)
			{
				writer.Write(latin1.GetBytes(Comment));
				writer.Write((byte)0);
			}

			writer.Flush();
			dest.Write(header.GetBuffer(), 0, (int)header.Length);
			return header.Length;
		}

		/// <summary>
		/// An empty file's deflated data: one final empty block.
		/// </summary>
		public override long WriteEmptyData(Stream dest)
		{
			dest.WriteByte(0x03);
			dest.WriteByte(0x00);
			Crc32 = 0;
			UncompressedSize = 0;
			CompressedSize = 2;
			return 2;
		}

		public override long WriteFooter(Stream dest)
		{
			BinaryWriter writer = new BinaryWriter(new TransientStream(dest));
			writer.Write(Crc32);
			writer.Write((uint)(UncompressedSize & 0xFFFFFFFF));
			writer.Flush();
			return 8;
		}
	}
}
