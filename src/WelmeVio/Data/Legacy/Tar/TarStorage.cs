/*
 * Reads and finishes tar archives on top of the shared Storage base. ReadItems clears a counter of
 * empty headers seen in a row. ReadItem drops each empty header and ends the read once two come in
 * a row, unless the handler's static IgnoreEndingHeaders switch is on. Complete appends two
 * zero-filled blocks as the closing marker.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Storage;
using WelmeVio.Data.Legacy.Utils.Streams;
using HeaderType = WelmeVio.Data.Legacy.Tar.HeaderType;

namespace WelmeVio.Data.Legacy.Tar
{
	/// <summary>
	/// Enumerates and manipulates tar formatted file.
	/// </summary>
	internal class TarStorage: Storage
	{
		public TarStorage(TarStorageHandler handler, AbstractFile storageFile) : base(handler, storageFile)
		{}

		private Int32 m_emptyHeaderCount = 0;

		#region Storage implementation.

		public override void ReadItems(Stream source)
		{
			// Cleared before each pass, so a count left over from an earlier read cannot end this
			// one early.
			m_emptyHeaderCount = 0;
			base.ReadItems (source);
		}

		#endregion
		#region Storage override.

		public TarStorageHandler TarHandler
		{
			get { return Handler as TarStorageHandler; }
		}

		protected override Boolean HasEndingHeader
		{
			get { return true; }
		}

		protected override void Complete(Stream stream)
		{
			// Two blocks of BlockSize, 2 × 512 = 1024 bytes. A new array is all zeros, and zeros
			// are what the ending headers consist of.
			Byte[] buffer = new Byte[TarStorageHandler.BlockSize * 2];
			stream.Write(buffer, 0, buffer.Length);
		}

		protected override StorageItem CreateItem()
		{
			return new TarStorageItem();
		}

		protected override StorageItem ReadItem(Stream source, ref Boolean endOfStorage)
		{
			TarStorageItem tarItem = base.ReadItem (source, ref endOfStorage) as TarStorageItem;
			if (tarItem != null && tarItem.IsEmpty)
			{
				// Two adjacent empty headers indicate the end of storage.
				if (!TarStorageHandler.IgnoreEndingHeaders && ++m_emptyHeaderCount >= 2)
					endOfStorage = true;
				return null;
			}
			// A real item breaks the run, so two empty headers with an entry between them do not
			// end the storage.
			m_emptyHeaderCount = 0;
			return tarItem;
		}

		#endregion
	}
}
