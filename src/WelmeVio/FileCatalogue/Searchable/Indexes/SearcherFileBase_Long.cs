/*
 * Fixed-size index of 64-bit integers, 8 bytes per record, used for sizes and for offsets into a
 * names file; record n sits at byte 12 + (n - 1) * 8.
 */
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public class SearcherFileBase_Long : SearcherFileBase_ValueType<long>
    {
        public SearcherFileBase_Long(string catalogueLocation, string fileName)
            : base(catalogueLocation, fileName)
        {
        }

        #region implementation

        public override void Write(BinaryWriter writer, long value)
        {
            writer.Write(value);
        }

        protected override long Read(BinaryReader reader)
        {
            return reader.ReadInt64();
        }

        protected override int RecordSize { get { return 8; } }
        #endregion
    }
}
