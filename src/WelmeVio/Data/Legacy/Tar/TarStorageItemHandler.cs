/*
 * Binds one tar header item to the generic storage handler machinery. The setters forward each
 * field to the underlying TarStorageItem and call RequiresUpdate only when the value actually
 * changes. The stream hooks limit reads to the entry's Size, measure the bytes written, pad the
 * data to a whole block, and mark the header for rewriting when the measured size no longer
 * matches the recorded one. The token class wraps a handler and gives typed access to it.
 */
using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Dates;
using WelmeVio.Data.Legacy.Utils.Storage;
using WelmeVio.Data.Legacy.Utils.Streams;
using StorageItemState = WelmeVio.Data.Utils.Storage.StorageItemState;

namespace WelmeVio.Data.Legacy.Tar
{
    /// <summary>
    /// Summary description for TarStorageItemHandler.
    /// </summary>
    internal sealed class TarStorageItemHandler : StorageItemHandler
    {
        /// <summary>
        /// This is true only for the handler built by the root constructor.
        /// </summary>
        private bool m_rootFolder;

        public TarStorageItemHandler(TarStorageHandler handler, TarStorageItem item) : base(handler, item)
        {
        }

        /// <summary>
        /// The exists flag goes to the base class; the item is built from the name alone, and a
        /// trailing separator makes it a directory.
        /// </summary>
        public TarStorageItemHandler(TarStorageHandler handler, string fullName, bool exists) : base(handler, exists)
        {
            if (fullName == null)
                throw new ArgumentNullException("fullName");

            if (fullName.Length == 0)
                throw new ArgumentException("The fullName cannot be empty.", "fullName");

            m_item = new TarStorageItem(fullName);
        }

        /// <summary>
        /// The root is a directory item named with a single separator and starts up to date, so it
        /// never needs a header write.
        /// </summary>
        public TarStorageItemHandler(TarStorageHandler handler) : base(handler, true)
        {
            m_item = new TarStorageItem(Path.DirectorySeparatorChar.ToString());
            m_item.State = StorageItemState.UpToDate;
            m_rootFolder = true;
        }

        public int Checksum
        {
            get { return this.TarItem.HeaderChecksum; }
        }

        public int DeviceMajorNumber
        {
            get { return this.TarItem.DeviceMajorNumber; }
            set
            {
                // Comparing first means assigning the current value again does not trigger a
                // header rewrite. The item's setter still checks the range before RequiresUpdate
                // runs.
                if (this.TarItem.DeviceMajorNumber != value)
                {
                    this.TarItem.DeviceMajorNumber = value;
                    this.RequiresUpdate();
                }
            }
        }

        public int DeviceMinorNumber
        {
            get { return this.TarItem.DeviceMinorNumber; }
            set
            {
                if (this.TarItem.DeviceMinorNumber != value)
                {
                    this.TarItem.DeviceMinorNumber = value;
                    this.RequiresUpdate();
                }
            }
        }

        public int GroupID
        {
            get { return this.TarItem.GroupID; }
            set
            {
                if (this.TarItem.GroupID != value)
                {
                    this.TarItem.GroupID = value;
                    this.RequiresUpdate();
                }
            }
        }

        public string GroupName
        {
            get { return this.TarItem.GroupName; }
            set
            {
                // Null is turned into empty before the comparison, because the item stores empty;
                // otherwise setting null over an empty name would look like a change.
                if (value == null) value = string.Empty;

                if (this.TarItem.GroupName != value)
                {
                    this.TarItem.GroupName = value;
                    this.RequiresUpdate();
                }
            }
        }

        public HeaderType HeaderType
        {
            get { return this.TarItem.HeaderType; }
        }

        public override bool IsFolder
        {
            get { return this.TarItem.IsFolder; }
        }

        public override bool IsRootFolder
        {
            get { return m_rootFolder; }
        }

        public DateTime LastModifiedDateTime
        {
            get { return this.TarItem.LastModifiedDateTime; }
            set
            {
                if (this.TarItem.LastModifiedDateTime != value)
                {
                    this.TarItem.LastModifiedDateTime = value;
                    this.RequiresUpdate();
                }
            }
        }

        public string LinkName
        {
            get { return this.TarItem.LinkName; }
            set
            {
                if (value == null) value = string.Empty;

                if (this.TarItem.LinkName != value)
                {
                    this.TarItem.LinkName = value;
                    this.RequiresUpdate();
                }
            }
        }

        public Permission Permissions
        {
            get { return this.TarItem.Permissions; }
            set
            {
                if (this.TarItem.Permissions != value)
                {
                    this.TarItem.Permissions = value;
                    this.RequiresUpdate();
                }
            }
        }

        public long Size
        {
            get { return this.TarItem.Size; }
        }

        public TarStorageItem TarItem
        {
            // This is null if the base item is not a TarStorageItem, so every member that
            // dereferences it depends on the item coming from this handler's constructors.
            get { return this.Item as TarStorageItem; }
        }

        public int UserID
        {
            get { return this.TarItem.UserID; }
            set
            {
                if (this.TarItem.UserID != value)
                {
                    this.TarItem.UserID = value;
                    this.RequiresUpdate();
                }
            }
        }

        public string UserName
        {
            get { return this.TarItem.UserName; }
            set
            {
                if (value == null) value = string.Empty;

                if (this.TarItem.UserName != value)
                {
                    this.TarItem.UserName = value;
                    this.RequiresUpdate();
                }
            }
        }


        public override Stream OpenWrite(FileSystemEventsSession session)
        {
            // Directories, links, devices and FIFOs have no data blocks, so writing content to
            // them is refused.
            if (this.TarItem.IsHeaderWithoutData)
                throw new FileSystemNotSupportedException("This is a header-only type of item. OpenWrite is not allowed.", null);

            return base.OpenWrite (session);
        }

        protected override bool FullNameTooLong(string path, string name)
        {
            return this.TarItem.FullNameTooLong(path, name);
        }

        protected override void OnCreated()
        {
            // A creation time is filled in only when none has been set, so an explicitly chosen
            // timestamp is kept.
            if (this.TarItem.LastModifiedDateTime == DateTime.MinValue)
                this.TarItem.LastModifiedDateTime = DateTime.Now;

            base.OnCreated();
        }

        protected override void OnDeleted()
        {
            // A deleted entry keeps no data length in either size field.
            TarItem.Size = 0;
            TarItem.ExpectedSize = 0;

            base.OnDeleted();
        }

        protected override Stream OnPreparingReadStream(Stream stream)
        {
            // Reads are limited to Size bytes from the start of the data, so the block padding and
            // the following headers cannot be read as content.
            WindowStream dataStream = new WindowStream(stream, 0, TarItem.Size);

            return base.OnPreparingReadStream(dataStream);
        }

        protected override Stream OnPreparingWriteStream(Stream stream)
        {
            // Size is reset before writing, because OnClosingWriteStream works out the new length
            // from the stream position.
            TarItem.Size = 0;
            WindowStream dataStream = new WindowStream(stream, -1);

            return base.OnPreparingWriteStream(dataStream);
        }

        protected override void OnClosingWriteStream(NotifyStream stream, Stream storageStream)
        {
            // The data length is the final position minus the item's offset and header size. This
            // assumes the write stream began just after the header.
            TarItem.Size = (storageStream.Position - Item.Location.Offset - Item.Location.HeaderSize);

            // This is the number of zero bytes needed to reach the next block boundary. If the
            // block size is 512, 700 bytes of data need (512 - 188) % 512 = 324 bytes of padding,
            // and exactly 1024 bytes need none.
            int lastBlockLen = (TarStorageHandler.BlockSize - (int)(TarItem.Size % TarStorageHandler.BlockSize)) % TarStorageHandler.BlockSize;
            if (lastBlockLen > 0)
            {
                byte[] paddingData = new byte[lastBlockLen];

                storageStream.Write(paddingData, 0, lastBlockLen);
            }

            // The header was written with ExpectedSize, so a different actual length means the
            // header has to be written again to record it.
            if (TarItem.ExpectedSize != TarItem.Size)
            {
                TarItem.ExpectedSize = TarItem.Size;
                Item.State = StorageItemState.NeedUpdate;
            }

            base.OnClosingWriteStream(stream, storageStream);
        }
    }

    /// <summary>
    /// Summary description for TarStorageItemHandlerToken.
    /// </summary>
    internal sealed class TarStorageItemHandlerToken : StorageItemHandlerToken
    {
        /// <summary>
        /// The token just wraps the handler; TarItemHandler returns null if the wrapped handler is
        /// of another type.
        /// </summary>
        public TarStorageItemHandlerToken(TarStorageItemHandler itemHandler) : base(itemHandler)
        {
        }

        public TarStorageItemHandler TarItemHandler
        {
            get { return this.ItemHandler as TarStorageItemHandler; }
        }
    }
}
