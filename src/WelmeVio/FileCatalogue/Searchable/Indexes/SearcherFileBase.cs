/*
 * Base for every catalogue index file. Each file starts with a 12-byte header holding a 32-bit
 * version and a 64-bit record count. CreateWriterAndWriteHeader writes that header, and the header
 * is read back when a reader is first opened. Reads go through one lazily opened reader per
 * object, which shares read access only and stays open until ReleaseLockedFile or Cleanup closes
 * it. Every read seeks that reader first, so its position is shared by all reads on the object.
 */
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public abstract class SearcherFileBase : DisposableObject
    {
        private BinaryReader _reader;
        private long? _totalRecords_ReadFromFile;

        public SearcherFileBase()
        {

        }

        public string FullPath { get; protected set; }

        public virtual int Version { get { return 1; } }

        protected int Version_ReadFromFile { get; private set; }

        public long TotalRecords_ReadFromFile
        {
            get
            {
                // The count is cached only once a reader has been opened, so a cold access opens
                // the file just to load the header.
                if (_totalRecords_ReadFromFile.HasValue) return _totalRecords_ReadFromFile.Value;
                GetReader(HeaderSize, SeekOrigin.Begin);
                return _totalRecords_ReadFromFile.Value;
            }
            private set
            {
                _totalRecords_ReadFromFile = value;
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file; the caller owns the returned writer and
        /// must dispose it so the data is flushed.
        /// </summary>
        public BinaryWriter CreateWriterAndWriteHeader(long totalRecords)
        {
            var writer = new BinaryWriter(System.IO.File.Open(FullPath, FileMode.Create));
            writer.Write(Version);
            writer.Write(totalRecords);
            return writer;
        }

        public void ReleaseLockedFile()
        {
            if (null != _reader)
            {
                _reader.Close();
                _reader = null;
            }
        }

        protected string ComposeFullPath(string location, string filename)
        {
            string fullPath = Path.Combine(location, filename);
            return fullPath;
        }

        protected override void Cleanup()
        {
            ReleaseLockedFile();
        }

        /// <summary>
        /// 4 bytes of version plus 8 bytes of record count.
        /// </summary>
        protected static int HeaderSize { get { return 12; } }

        protected BinaryReader GetReader(long position, SeekOrigin origin)
        {
            if (null == _reader)
            {
                _reader = CreateReader();
            }
            _reader.BaseStream.Seek(position, origin);
            return _reader;
        }

        protected BinaryReader CreateReader()
        {
            var reader = new BinaryReader(System.IO.File.Open(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read));
            ReadHeader(reader);
            return reader;
        }

        private void ReadHeader(BinaryReader reader)
        {
            Version_ReadFromFile = reader.ReadInt32();
            TotalRecords_ReadFromFile = reader.ReadInt64();
        }
    }
}
