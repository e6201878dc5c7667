/*
 * Stores each record as the 8-byte value of DateTime.ToBinary, which keeps the Kind, and restores
 * it with DateTime.FromBinary; the builder writes the same ToBinary values directly, so both paths
 * produce one format.
 */
using System;
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public class SearcherFileBase_DateTime : SearcherFileBase_ValueType<DateTime>
    {
        public SearcherFileBase_DateTime(string catalogueLocation, string fileName)
            : base(catalogueLocation, fileName)
        {
        }

        #region implementation

        public override void Write(BinaryWriter writer, DateTime value)
        {
            writer.Write(value.ToBinary());
        }

        protected override DateTime Read(BinaryReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        protected override int RecordSize { get { return 8; } }
        #endregion
    }
}
