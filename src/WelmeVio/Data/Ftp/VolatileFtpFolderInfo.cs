using System;
using System.Collections;

using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Represents a volatile folder (content and properties extracted from an FTP server after a period of time). 
	/// </summary>
	internal class VolatileFtpFolderInfo
	{
		// Locking object for synchronized access.
		object m_lock = new object();

		// Table of items contained in this folder.
		Hashtable m_itemInfos = new Hashtable();

		// Expiration date/time for the volatile folder info.
		DateTime m_expiration = DateTime.MinValue;

		/// <summary>
		/// Creates a new VolatileFtpFolderInfo instance.
		/// </summary>
		public VolatileFtpFolderInfo(FtpItemInfoList items, TimeSpan duration)
		{
			this.Update(items, duration);
		}

		/// <summary>
		/// Determines whether the volatile folder has expired.
		/// </summary>
		public bool Expired
		{
			get
			{
				// Discard sets the expiration to DateTime.MinValue, so the folder then always
				// reports expired.
				return (m_expiration <= DateTime.Now);
			}
		}

		/// <summary>
		/// Gets an item in the volatile folder.
		/// </summary>
		/// <param name="name">The name of the item to get.</param>
		/// <returns>
		/// If the item exists, an FtpItemInfo instance of the item, otherwise null.
		/// </returns>
		/// <remarks>
		/// When the name parameter is empty, this method returns the information of the folder itself.
		/// </remarks>
		public FtpItemInfo GetItemInfo(string name)
		{
			if(name == null)
			{
				throw new ArgumentNullException("name");
			}

			// An empty name means the folder itself and skips the table lookup.
			if(name.Length == 0)
			{
				return FtpItemInfo.Empty;
			}

			lock(m_lock)
			{
				if(m_itemInfos.Contains(name))
				{
					return (m_itemInfos[name] as FtpItemInfo);
				}
			}

			return null;
		}

		/// <summary>
		/// Updates the volatile folder.
		/// </summary>
		/// <param name="items">The new items to cache.</param>
		/// <param name="duration">Duration before the cache expires.</param>
		/// <remarks>
		/// This method discards all items in the cache and replaces them with the specified ones.
		/// </remarks>
		public void Update(FtpItemInfoList items, TimeSpan duration)
		{
			// A positive duration guarantees that freshly cached items are not already expired.
			if(duration <= TimeSpan.Zero)
			{
				throw new ArgumentException("The duration must be greater than zero.", "duration");
			}

			m_expiration = DateTime.Now.Add(duration);
			lock(m_lock)
			{
				// Null items leave an empty cache. Lookups are by exact, case-sensitive name.
				m_itemInfos.Clear();

				if(items != null)
				{
					foreach(FtpItemInfo item in items)
					{
						// Hashtable.Add throws on a duplicate name, and by this point the table
						// has already been cleared.
						m_itemInfos.Add(item.Name, item);
					}
				}
			}
		}

		/// <summary>
		/// Marks this instance as expired.
		/// </summary>
		public void Discard()
		{
			m_expiration = DateTime.MinValue;
		}
	}
}
