using WelmeVio.Data;
using System;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Storage;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Tar
{
	internal sealed class TarStorageItemHandler : StorageItemHandler
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItemHandler"/>.
		/// </summary>
		/// <param name="handler">Owner storage handler object.</param>
		/// <param name="item">Storage item.</param>
		public TarStorageItemHandler(
			TarStorageHandler handler,
			TarStorageItem item)
			: base(handler, item)
		{
		}

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItemHandler"/>.
		/// </summary>
		/// <param name="handler">Owner storage handler object.</param>
		/// <param name="fullName">Storage item name.</param>
		/// <param name="exists">Value indicating whether the current storage item exists.</param>
		/// <exception cref="ArgumentNullException">Occurs when the value is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Occurs when the value is empty.</exception>
		public TarStorageItemHandler(
			TarStorageHandler handler,
			string fullName,
			bool exists)
			: base(handler, exists)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}

			if (fullName.Length == 0)
			{
				throw new ArgumentException("The fullName cannot be empty.", "fullName");
			}

			// Init storage item.
			this.m_item = new TarStorageItem(fullName);
		}

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItemHandler"/>.
		/// </summary>
		/// <param name="handler">Owner storage handler object.</param>
		public TarStorageItemHandler(TarStorageHandler handler)
			: base(handler, true)
		{
			// The root is the single-separator name, which marks it as a directory.
			this.m_item = new TarStorageItem(System.IO.Path.DirectorySeparatorChar.ToString());
			this.m_item.State = StorageItemState.UpToDate;
			this.m_rootFolder = true;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the header checksum.
		/// </summary>
		public int Checksum
		{
			get
			{
				return this.TarItem.HeaderChecksum;
			}
		}

		/// <summary>
		/// Gets or sets the device major number.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is invalid.</exception>
		public int DeviceMajorNumber
		{
			get
			{
				return this.TarItem.DeviceMajorNumber;
			}
			set
			{
				// An update is requested only when the value actually changes, so setting the same
				// value again does not mark the item dirty.
				if (this.TarItem.DeviceMajorNumber != value)
				{
					this.TarItem.DeviceMajorNumber = value;
					this.RequiresUpdate();
				}
			}
		}
		/// <summary>
		/// Gets or sets the device minor number.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is invalid</exception>
		public int DeviceMinorNumber
		{
			get
			{
				return this.TarItem.DeviceMinorNumber;
			}
			set
			{
				if (this.TarItem.DeviceMinorNumber != value)
				{
					this.TarItem.DeviceMinorNumber = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the group ID.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is invalid</exception>
		public int GroupID
		{
			get
			{
				return this.TarItem.GroupID;
			}
			set
			{
				if (this.TarItem.GroupID != value)
				{
					this.TarItem.GroupID = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the group name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is too long.</exception>
		public string GroupName
		{
			get
			{
				return this.TarItem.GroupName;
			}
			set
			{
				// Null is normalised first so that comparing it with the stored empty string does
				// not report a change.
				if (value == null)
				{
					value = string.Empty;
				}

				if (this.TarItem.GroupName != value)
				{
					this.TarItem.GroupName = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets the tar storage item type.
		/// </summary>
		public WelmeVio.Data.Tar.HeaderType HeaderType
		{
			get
			{
				return this.TarItem.HeaderType;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the storage item is a folder.
		/// </summary>
		public override bool IsFolder
		{
			get
			{
				return this.TarItem.IsFolder;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the storage item is a root folder.
		/// </summary>
		public override bool IsRootFolder
		{
			get
			{
				return this.m_rootFolder;
			}
		}

		/// <summary>
		/// Gets or sets the last modified date and time.
		/// </summary>
		public DateTime LastModifiedDateTime
		{
			get
			{
				return this.TarItem.LastModifiedDateTime;
			}
			set
			{
				if (this.TarItem.LastModifiedDateTime != value)
				{
					this.TarItem.LastModifiedDateTime = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the link name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value of the
		/// linkname is too long.</exception>
		public string LinkName
		{
			get
			{
				return this.TarItem.LinkName;
			}
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				if (this.TarItem.LinkName != value)
				{
					this.TarItem.LinkName = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the permissions.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is invalid.</exception>
		public Permission Permissions
		{
			get
			{
				return this.TarItem.Permissions;
			}
			set
			{
				if (this.TarItem.Permissions != value)
				{
					this.TarItem.Permissions = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets the storage item size.
		/// </summary>
		public long Size
		{
			get
			{
				return this.TarItem.Size;
			}
		}

		/// <summary>
		/// Gets the tar storage item.
		/// </summary>
		public TarStorageItem TarItem
		{
			get
			{
				return this.Item as TarStorageItem;
			}
		}

		/// <summary>
		/// Gets or sets the user ID.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is invalid</exception>
		public int UserID
		{
			get
			{
				return this.TarItem.UserID;
			}
			set
			{
				if (this.TarItem.UserID != value)
				{
					this.TarItem.UserID = value;
					this.RequiresUpdate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is too long.</exception>
		public string UserName
		{
			get
			{
				return this.TarItem.UserName;
			}
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				if (this.TarItem.UserName != value)
				{
					this.TarItem.UserName = value;
					this.RequiresUpdate();
				}
			}
		}

		#endregion

		#region Public methods

		public override Stream OpenWrite(FileSystemEventsSession session)
		{
			// Header-only types have no data blocks, so no write stream is offered for them.
			if (this.TarItem.IsHeaderWithoutData)
			{
				throw new FileSystemNotSupportedException("This is a header-only type of item. OpenWrite is not allowed.");
			}

			return base.OpenWrite(session);
		}

		#endregion

		#region Protected methods

		protected override bool FullNameTooLong(string path, string name)
		{
			return this.TarItem.FullNameTooLong(path, name);
		}

		protected override void OnCreated()
		{
			// New items with no time set get the current local time, which is later stored as a
			// Unix time.
			if (this.TarItem.LastModifiedDateTime == DateTime.MinValue)
			{
				this.TarItem.LastModifiedDateTime = DateTime.Now;
			}

			base.OnCreated();
		}

		protected override void OnDeleted()
		{
			this.TarItem.Size = 0;
			this.TarItem.ExpectedSize = 0;
			base.OnDeleted();
		}

		protected override Stream OnPreparingReadStream(Stream stream)
		{
			// Reads are limited to Size bytes, so the block padding never appears as data.
			WindowStream currentElementStream = new WindowStream(stream, 0, this.TarItem.Size);
			return base.OnPreparingReadStream(currentElementStream);
		}

		protected override Stream OnPreparingWriteStream(Stream stream)
		{
			// Set the default write size.
			this.TarItem.Size = 0;

			// Create the temporary stream.
			WindowStream currentElementStream = new WindowStream(stream, -1);
			return base.OnPreparingWriteStream(currentElementStream);
		}

		protected override void OnClosingWriteStream(NotifyStream stream, Stream storageStream)
		{
			// Store the item size and check for additional blocks filling.
			this.TarItem.Size = storageStream.Position - this.Item.Location.Offset - this.Item.Location.HeaderSize;
			// This is the padding to the next 512-byte boundary, e.g. a size of 1000 needs 24
			// bytes and 1024 needs 0.
			int endSpaceSize = (TarStorageHandler.BlockSize - ((int)(this.TarItem.Size % TarStorageHandler.BlockSize))) % TarStorageHandler.BlockSize;
			if (endSpaceSize > 0)
			{
				byte[] buffer = new byte[endSpaceSize];
				storageStream.Write(buffer, 0, endSpaceSize);
			}

			// If the expected size is different from the real stream size mark the item as requiring an update.
			if (this.TarItem.ExpectedSize != this.TarItem.Size)
			{
				// Save the real item size.
				this.TarItem.ExpectedSize = this.TarItem.Size;
				this.Item.State = StorageItemState.NeedUpdate;
			}

			// Close the stream.
			base.OnClosingWriteStream(stream, storageStream);
		}

		#endregion

		#region Private fields

		// Root folder flag.
		private bool m_rootFolder = false;

		#endregion
	}
}
