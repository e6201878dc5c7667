using System;
using System.Collections;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	/// <summary>
	/// Defines the storage and location of an item.
	/// This key indicates that part of a storage is being used.
	/// No two keys in the same storage can have overlapping locations, and
	/// no empty keys are allowed (unless they be appended to the last offset
	/// of the storage).
	/// </summary>
	/// <stereotype>Data</stereotype>
	/// <module name="Storage"></module>
	/// <entity name="Storage"></entity>
	/// <entity name="StorageItem"></entity>
	class StorageKey
	{
		// -- FIELDS  ------------------------------------------------------------

		private Storage m_storage;

		private long m_offset;
		private long m_headerSize;
		private long m_dataSize;
		private long m_footerSize;

		// -- CONSTRUCTORS  ------------------------------------------------------

		/// <summary>
		/// Creates a new empty key.
		/// </summary>
		public StorageKey()
		{
		}


		// -- PROPERTIES  --------------------------------------------------------

		/// <summary>
		/// Gets or sets key's storage.
		/// </summary>
		/// <value>
		/// storage where key is allocated, null if empty key
		/// </value>
		/// <returns>current storage</returns>
		public Storage Storage
		{
			get
			{
				return m_storage;
			}
			set
			{
				m_storage = value;
			}
		}

		/// <summary>
		/// Gets or sets key's storage offset.
		/// </summary>
		/// <value>
		/// file offset (from the beginning of the file), 0 if empty key
		/// </value>
		/// <returns>current offset</returns>
		/// <exception cref="ArgumentOutOfRangeException">if <i>value</i> is smaller than 0</exception>
		public long Offset
		{
			get
			{
				return m_offset;
			}
			set
			{
				if (value < 0)
				{
					ThrowException.ThrowArgumentOutOfRangeException("Offset", value,
							"The offset cannot be negative.");
				}
				m_offset = value;
			}
		}

		/// <summary>
		/// Gets or sets key's header size in the allocated storage.
		/// Locations without headers must have header field set to 0.
		/// </summary>
		/// <value>new header size</value>
		/// <returns>current header size</returns>
		/// <exception cref="ArgumentOutOfRangeException">if <i>value</i> is smaller than 0</exception>
		public long HeaderSize
		{
			get
			{
				return m_headerSize;
			}
			set
			{
				if (value < 0)
				{
					ThrowException.ThrowArgumentOutOfRangeException("HeaderSize", value,
							"The header size cannot be negative.");
				}
				m_headerSize = value;
			}
		}

		/// <summary>
		/// Gets or sets key's data size in the allocated storage.
		/// </summary>
		/// <value>new data size</value>
		/// <returns>current data size</returns>
		/// <exception cref="ArgumentOutOfRangeException">if <i>value</i> is smaller than 0</exception>
		public long DataSize
		{
			get
			{
				return m_dataSize;
			}
			set
			{
				if (value < 0)
				{
					ThrowException.ThrowArgumentOutOfRangeException("DataSize", value,
							"The data size cannot be negative.");
				}
				m_dataSize = value;
			}
		}

		/// <summary>
		/// Gets or sets key's footer size in the allocated storage.
		/// </summary>
		/// <value>new footer size</value>
		/// <returns>current footer size</returns>
		/// <exception cref="ArgumentOutOfRangeException">if <i>value</i> is smaller than 0</exception>
		public long FooterSize
		{
			get
			{
				return m_footerSize;
			}
			set
			{
				if (value < 0)
				{
					ThrowException.ThrowArgumentOutOfRangeException("FooterSize", value,
							"The footer size cannot be negative.");
				}
				m_footerSize = value;
			}
		}

		/// <summary>
		/// Gets key's size in the allocated storage.
		/// </summary>
		/// <returns>current key's size</returns>
		public long TotalSize
		{
			get
			{
				// Example: header 30, data 100, footer 16 give 146 bytes.
				return m_headerSize + m_dataSize + m_footerSize;
			}
		}


		// -- METHODS  -----------------------------------------------------------

		/// <summary>
		/// Clears key's information, maiking it empty.
		/// </summary>
		public void Clear()
		{
			m_storage = null;
			m_offset = 0;
			m_headerSize = 0;
			m_dataSize = 0;
			m_footerSize = 0;
		}
	}

	/// <summary>
	/// Logical comparator of storage keys.
	/// </summary>
	/// <module name="Storage"></module>
	/// <entity name="StorageKey"></entity>
	class StorageKeyComparer : IComparer
	{
		public StorageKeyComparer()
		{
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			StorageKey l = x as StorageKey;
			StorageKey r = y as StorageKey;
			if ((l == null) || (r == null))
			{
				// This includes the null == null condition.
				// Whenever a key comparison fails, it's just an internal invalid state.
				throw new FileSystemInternalException("Invalid item comparison.");
			}

			// Reference equality only; equal but distinct keys go through the checks below.
			if (l == r)
			{
				return 0;
			}

			// Internals: Compare offset.
			if (l.Offset < r.Offset)
			{
				// Keys at different offsets must not overlap: the earlier one must end at or
				// before the later one starts.
				if (l.Offset + l.TotalSize > r.Offset)
				{
					throw new FileSystemInternalException(
							"Overlapping storage keys.");
				}
				return -1;
			}

			if (l.Offset > r.Offset)
			{
				if (r.Offset + r.TotalSize > l.Offset)
				{
					throw new FileSystemInternalException(
							"Overlapping storage keys.");
				}
				return 1;
			}

			// Check for empty keys.
			if ((l.TotalSize > 0) && (r.TotalSize > 0))
			{
				throw new FileSystemInternalException(
						"Overlapping storage keys.");
			}

			// An empty key sorts before a non-empty key at the same offset.
			if (l.TotalSize + r.TotalSize > 0)
			{
				if (l.TotalSize != 0)
				{
					return 1;
				}
				return -1;
			}
			// Empty keys: Compare by hash codes.
			int lh = l.GetHashCode();
			int rh = r.GetHashCode();
			// Two empty keys at the same offset are ordered by hash code; equal hashes give 1
			// either way, so the order is not symmetric.
			if (lh >= rh)
			{
				return 1;
			}
			return -1;
		}

		#endregion
	}
}
