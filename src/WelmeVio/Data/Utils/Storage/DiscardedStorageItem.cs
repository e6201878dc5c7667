/*
 * Stands in for an archive entry that has been removed, keeping only a copy of its offset and
 * header, data and footer sizes so the space it occupied is still described. It has an empty name
 * and reports the Discarded state, while reading, skipping or writing its parts and setting its
 * name all throw an internal exception.
 */
using System;
using System.IO;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Utils.Storage
{
	/// <summary>
	/// Represents a GhettoZIP item that has been discarded from a ZIPArchive, leaving a blank entry in it's place.
	/// </summary>

	class DiscardedStorageItem : StorageItem
	{
		private class DiscardedStorageKey : StorageKey
		{
			public DiscardedStorageKey(StorageKey originalKey)
			{
				// A discarded entry must take its location from an existing entry.
				if (originalKey == null)
				{
					throw new ArgumentNullException("originalKey");
				}

				this.Offset = originalKey.Offset;
				this.HeaderSize = originalKey.HeaderSize;
				this.DataSize = originalKey.DataSize;
				this.FooterSize = originalKey.FooterSize;
			}
		}

		private DiscardedStorageKey m_discardedLocation;

		public DiscardedStorageItem(StorageItem originalItem)
		{
			if (originalItem == null)
			{
				throw new ArgumentNullException("originalItem");
			}

			// Copies the location instead of keeping the original key, so later changes to the
			// original entry's key do not move this slot.
			m_discardedLocation = new DiscardedStorageKey(originalItem.Location);
		}

		public override long CurrentHeaderSize
		{
			get
			{
				// Reports the header size recorded when the entry was discarded, since no header
				// is ever read again.
				return m_discardedLocation.HeaderSize;
			}
		}

		public override string FullName
		{
			get
			{
				return String.Empty;
			}

			set
			{
				throw new FileSystemInternalException();
			}
		}

		public override StorageKey Location
		{
			get
			{
				return m_discardedLocation;
			}
		}

		public override StorageItemState State
		{
			get
			{
				return StorageItemState.Discarded;
			}
		}

		public override long ReadHeader(Stream source)
		{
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
	}
}
