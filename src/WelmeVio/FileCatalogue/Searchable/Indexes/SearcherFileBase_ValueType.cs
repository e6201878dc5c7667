/*
 * Base for fixed-width index files: record n, counted from 1, starts at byte 12 + (n - 1) *
 * RecordSize, and ReadDetails seeks there and decodes one value with the subclass's Read.
 */
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public abstract class SearcherFileBase_ValueType<T> : SearcherFileBase where T : struct
    {
        public SearcherFileBase_ValueType(string catalogueLocation, string fileName)
        {
            this.FullPath = ComposeFullPath(catalogueLocation, fileName);
        }

        #region abstract (...for various types)

        public abstract void Write(BinaryWriter writer, T value);

        protected abstract T Read(BinaryReader reader);
        protected abstract int RecordSize { get; }

        #endregion

        #region implementation

        public T ReadDetails(uint fileNo)
        {
            long seekOffset = CalculateOffset(fileNo);
            var reader = GetReader(seekOffset, SeekOrigin.Begin);
            return Read(reader);
        }

        protected long CalculateOffset(uint fileNo)
        {
            var recordSize = RecordSize;
            // Numbers start at 1, so record 1 sits right after the header at byte 12, whatever the
            // record size.
            long headerOffset = HeaderSize + ((fileNo - 1) * recordSize);
            return headerOffset;
        }

        #endregion
    }
}
