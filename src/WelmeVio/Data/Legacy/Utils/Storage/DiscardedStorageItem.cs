/*
 * Stands in for a storage item that has been dropped. It keeps the original item's offset and
 * section sizes, reports the Discarded state and an empty full name, and throws on any attempt to
 * rename, read or write it.
 */
using System;
using System.IO;


using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	internal class DiscardedStorageItem : StorageItem
	{
		// Fields
		private DiscardedStorageKey m_discardedLocation;

		// Ctor
		public DiscardedStorageItem(StorageItem originalItem)
		{
			if (originalItem == null) throw new ArgumentNullException("originalItem");

			// The offset and sizes are taken once, at construction, from the original item's key.
			m_discardedLocation = new DiscardedStorageKey(originalItem.Location);
		}

		// Implementation
		public override long CurrentHeaderSize
		{
			// Returns the header size taken from the original item's key.
			get { return m_discardedLocation.HeaderSize; }
		}

		public override string FullName
		{
			get { return String.Empty; }
			set { throw new FileSystemInternalException(); }
		}

		public override StorageKey Location
		{
			get { return m_discardedLocation; }
		}

		public override StorageItemState State
		{
			get { return StorageItemState.Discarded; }
		}

		public override long ReadHeader(Stream source)
		{
			// Any stream operation on a discarded item is treated as an internal error.
			throw new FileSystemInternalException();
		}

		public override long SkipData(Stream source)
		{
			throw new FileSystemInternalException();
		}

		public override long ReadFooter(Stream source)
		{
			throw new FileSystemInternalException();
		}

		public override long WriteHeader(Stream dest)
		{
			throw new FileSystemInternalException();
		}

		public override long WriteFooter(Stream dest)
		{
			throw new FileSystemInternalException();
		}

		// Discarded key
		private class DiscardedStorageKey : StorageKey
		{
			/// <summary>
			/// Throws on null. Otherwise it copies the original key's offset and its header, data
			/// and footer sizes.
			/// </summary>
			public DiscardedStorageKey(StorageKey originalKey)
			{
				if (originalKey == null) throw new ArgumentNullException("originalKey");

				Offset = originalKey.Offset;
				HeaderSize = originalKey.HeaderSize;
				DataSize = originalKey.DataSize;
				FooterSize = originalKey.FooterSize;
			}
		}
	}
}
