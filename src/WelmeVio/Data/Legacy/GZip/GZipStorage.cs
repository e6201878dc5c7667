using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Storage;

namespace WelmeVio.Data.Legacy.GZip
{
	/// <summary>
	/// Represents a GZip stream in a file, either in a GZipArchive or a GZippedFile.
	/// </summary>
	internal class GZipStorage : Storage
	{
		//=====================================================================
		//===  Constructors  ==================================================
		//=====================================================================

		/// <summary>
		/// Initializes a new instance of the GZipStorage class.
		/// </summary>
		/// <param name="handler">The handler to use.</param>
		/// <param name="storageFile">The file containing the storage.</param>
		public GZipStorage(GZipStorageHandler handler, AbstractFile storageFile)
			: base(handler, storageFile)
		{
		}

		/// <summary>
		/// Creates a new GZip based storage item.
		/// </summary>
		/// <returns>A new StorageItem based on GZip.</returns>
		protected override StorageItem CreateItem()
		{
			return new GZipStorageItem();
		}

		/// <summary>
		/// Reads the next storage item headers from the stream.
		/// </summary>
		/// <param name="source">The stream containing the storage item header.</param>
		/// <param name="endOfStorage">True on output, indicates whether the storage is all read.</param>
		/// <returns>A new GZip StorageItem, or null if not found.</returns>
		protected override StorageItem ReadItem(Stream source, ref bool endOfStorage)
		{
			StorageItem item = base.ReadItem(source, ref endOfStorage);

			// In single-file mode the first stream is taken as the whole storage. Any gzip streams
			// that follow are not read as more items.
			if (item != null && !GZipStorageHandler.AllowMultipleFiles)
			{
				// When the host size is unknown (-1), the data size is measured by skipping
				// through the data. Otherwise it is the file size minus the header size, for
				// example 1000 - 18 = 982 bytes.
				if (this.Handler.MainFile.Size == -1)
					item.Location.DataSize = item.SkipData(source);
				else
					item.Location.DataSize = this.Handler.MainFile.Size - item.Location.HeaderSize;
				// Reading stops after one item, so the base class never tries to parse trailing
				// data as another header.
				endOfStorage = true;
			}

			return item;
		}
	}
}
