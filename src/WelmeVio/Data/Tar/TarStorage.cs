/*
 * Reads and writes the entries of a tar archive on top of the shared storage base. While reading,
 * it counts consecutive empty headers and ends the archive at the second one. Finishing a write
 * appends two zero-filled blocks as the end marker.
 */
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Utils.Storage;
 
namespace WelmeVio.Data.Tar {
	internal class TarStorage : Storage {

		public TarStorage (TarStorageHandler handler, AbstractFile storageFile) 
				: base(handler, storageFile) {
		}
		
		/// <summary>
		/// Number of empty headers seen in a row. Any non-empty item resets it.
		/// </summary>
		private int m_emptyHeaderCount = 0;
		
		public override void ReadItems (Stream source) {
			// Reset before each read so a count left from an earlier pass cannot end this one
			// early.
			m_emptyHeaderCount = 0;
			base.ReadItems(source);
		}

		public TarStorageHandler TarHandler {
			get {
				return Handler as TarStorageHandler;
			}
		}
		
		protected override bool HasEndingHeader {
			get {
				return true;
			}
		}

		protected override void Complete(Stream stream) {
			// 2 × 512 = 1024 zero bytes, matching the two empty headers that ReadItem treats as
			// the end.
			byte[] emptyHeaders = new byte[TarStorageHandler.BlockSize * 2];
			stream.Write(emptyHeaders, 0, emptyHeaders.Length);
		}
		
		protected override StorageItem CreateItem () {
			return new TarStorageItem();
		}
		
		protected override StorageItem ReadItem(Stream source, ref bool endOfStorage) {

			TarStorageItem item = base.ReadItem(source, ref endOfStorage) as TarStorageItem;
			// Empty headers are never returned as items. When IgnoreEndingHeaders is set they are
			// skipped without ending the read.
			if(item != null && item.IsEmpty) {
				if(!TarStorageHandler.IgnoreEndingHeaders) {
					if(++m_emptyHeaderCount >= 2) {
						endOfStorage = true;
					}
				}
				return null;
			}
			m_emptyHeaderCount = 0;
			return item;

		}
	}
}
