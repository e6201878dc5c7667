using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	/// <stereotype>Utility</stereotype>
	/// <module name="Storage"></module>
	/// <entity name="AbstractFile"></entity>
	abstract class StorageItem
	{
		/// <summary>Item's storage location.</summary>
		private StorageKey m_location = new StorageKey();

		/// <summary>Stabilishes item's state.</summary>
		private StorageItemState m_state = StorageItemState.Unassigned;

		// -- CONSTRUCTORS  ------------------------------------------------------

		protected StorageItem(Storage storage)
		{
			if (storage == null)
			{
				throw new ArgumentNullException("storage");
			}
			m_location.Storage = storage;
			// An item bound to a storage starts up to date; the parameterless constructor leaves
			// it unassigned with an empty location.
			m_state = StorageItemState.UpToDate;
		}

		protected StorageItem()
		{
		}


		// -- PROPERTIES  --------------------------------------------------------

		/// <summary>
		/// Current size of the item's header.
		/// </summary>
		/// <value>current header size in bytes</value>
		public abstract long CurrentHeaderSize { get; }
		
		/// <summary>
		/// Gets item's location on the storage.
		/// </summary>
		/// <returns>item's location</returns>
		public virtual StorageKey Location
		{
			get
			{
				return m_location;
			}
		}

		/// <summary>
		/// Gets or sets item's name and full path.
		/// </summary>
		/// <value>
		/// this property cannot be null
		/// </value>
		/// <returns>name and full path</returns>
		public abstract String FullName { get; set; }


		/// <summary>
		/// Gets or sets the item's state.
		/// </summary>
		/// <value>
		/// this property cannot be null
		/// </value>
		/// <returns>item's state</returns>
		public virtual StorageItemState State
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
			}
		}


		// -- METHODS  -----------------------------------------------------------

		/// <summary>
		/// Reads item header.
		/// </summary>
		/// <param name="source">stream to read from (transfer from + 
		/// beginning of header Location.Offset)</param>
		/// <returns>size of the item header</returns>
		public abstract long ReadHeader(Stream source);

		/// <summary>
		/// Reads additional data from the source.
		/// </summary>
		/// <param name="source">stream to read from
		/// (transfer from + Location.Offset + Location.HeaderSize)</param>
		/// <returns>size of additional data (0 by default)</returns>
		public virtual long ReadFooter(Stream source)
		{
			return 0;
		}

		/// <summary>
		/// Skips item's data on read operations.
		/// </summary>
		/// <param name="source">stream to skip item data on
		/// (transfer from + Location.Offset + Location.HeaderSize)</param>
		/// <returns>size of data skipped</returns>
		public abstract long SkipData(Stream source);

		/// <summary>
		/// For in-place updates the header must occupy exactly the bytes it had before, otherwise
		/// neighbouring data would be overwritten.
		/// </summary>
		public virtual void WriteHeader(Stream dest, long size)
		{
			if (WriteHeader(dest) != size)
			{
				throw new FileSystemInternalException(
						"An update in place did not write the expected number of bytes.");
			}
		}

		/// <summary>
		/// Writes a header.
		/// </summary>
		/// <param name="dest">the stream to write the header to
		/// (transfer to + appropriate offset)</param>
		/// <returns>size of header written</returns>
		public abstract long WriteHeader(Stream dest);


		/// <summary>
		/// Writes an empty data where data used to be.
		/// </summary>
		/// <param name="dest">the stream to write the empty data to
		/// (transfer to + Location.Offset + Location.HeaderSize)</param>
		/// <returns>size of data written</returns>
		public virtual long WriteEmptyData(Stream dest)
		{
			return 0;
		}

		/// <summary>
		/// Same exact-size rule as WriteHeader for in-place footer updates.
		/// </summary>
		public virtual void WriteFooter(Stream dest, long size)
		{
			if (WriteFooter(dest) != size)
			{
				throw new FileSystemInternalException(
						"An update in place did not write the expected number of bytes.");
			}
		}

		/// <summary>
		/// Writes a footer.
		/// </summary>
		/// <param name="dest">the stream to write the footer to
		/// (transfer to + Location.HeaderSize + Location.Offset)</param>
		/// <returns>size of footer written</returns>
		public virtual long WriteFooter(Stream dest)
		{
			return 0;
		}
	}
}
