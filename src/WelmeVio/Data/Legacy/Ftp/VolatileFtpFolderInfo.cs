/*
 * Caches one folder's item listing, keyed by item name, until an expiration time. Update clears
 * the table, reloads it and resets the expiry. Discard forces the cache to count as expired.
 * GetItemInfo looks items up under the lock but does not check expiry, so callers read Expired
 * themselves.
 */
using System;
using System.Collections;

namespace WelmeVio.Data.Legacy.Ftp
{
	internal class VolatileFtpFolderInfo
	{
		#region Ctor and Dtor

		public VolatileFtpFolderInfo(FtpItemInfoList items, TimeSpan duration)
		{
			this.Update(items, duration);
		}

		#endregion
	
		#region [Instance Properties]

		public bool Expired
		{
			get
			{
				return (m_expiration <= DateTime.Now);
			}
		}

		#endregion

		#region [Instance Methods]
		
		public FtpItemInfo GetItemInfo(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// An empty name yields FtpItemInfo.Empty rather than null, so callers can tell a blank
			// name from an unlisted one.
			if (name.Length == 0)
			{
				return (FtpItemInfo.Empty);
			}

			lock (m_lock)
			{
				if (m_itemInfos.Contains(name))
				{
					return (m_itemInfos[name] as FtpItemInfo);
				}
			}

			return (null);
		}

		public void Update(FtpItemInfoList items, TimeSpan duration)
		{
			if (duration <= TimeSpan.Zero)
			{
				throw new ArgumentException("The duration must be greater than zero.", "duration");
			}

			m_expiration = DateTime.Now.Add(duration);

			lock (m_lock)
			{
				m_itemInfos.Clear();

				if (items != null)
				{
					foreach (FtpItemInfo item in items)
					{
						// Hashtable.Add throws on a duplicate name, leaving only the items added
						// before it.
						m_itemInfos.Add(item.Name, item);
					}
				}
			}
		}

		public void Discard()
		{
			// DateTime.MinValue is never later than now, so Expired becomes true at once.
			m_expiration = DateTime.MinValue;
		}

		#endregion
	
		#region [Instance Variables]
		
		private object m_lock = new object();
		private Hashtable m_itemInfos = new Hashtable();
		private DateTime m_expiration = DateTime.MinValue;

		#endregion
	}
}
