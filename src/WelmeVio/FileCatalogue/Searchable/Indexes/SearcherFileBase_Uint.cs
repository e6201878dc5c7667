/*
 * Fixed-size index of unsigned 32-bit numbers, 4 bytes per record, used for directory numbers;
 * record 3, for example, starts at byte 12 + 2 * 4 = 20.
 */
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public class SearcherFileBase_Uint : SearcherFileBase_ValueType<uint>
    {
        public SearcherFileBase_Uint(string catalogueLocation, string fileName)
            : base(catalogueLocation, fileName)
        {
        }

        #region implementation

        public override void Write(BinaryWriter writer, uint value)
        {
            writer.Write(value);
        }

        protected override uint Read(BinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        protected override int RecordSize { get { return 4; } }
        #endregion
    }
}
