/*
 * Builds and reads a names file that stores each distinct name once, together with the object
 * numbers that carry it. During a build, Add collects names in an in-memory trie. EndBuild then
 * writes the names file plus a companion offsets file, which maps each object number to the byte
 * offset of its name record. Afterwards ReadName reads one name at an offset, and ReadAll walks
 * every record in order. Each record after the header is a length-prefixed string, a 32-bit count,
 * then that many 32-bit numbers.
 */
using WelmeVio.Core.Trie;
using WelmeVio.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public class SearcherFileBase_UniqueNames : SearcherFileBase
    {
        private Trie<uint> trie = null;
        private int trieItemsCounter = 0;

        public SearcherFileBase_UniqueNames(string catalogueLocation, string fileName)
        {
            this.FullPath = ComposeFullPath(catalogueLocation, fileName);
        }

        #region abstract (...for various types)

        public string ReadName(long offset)
        {
            return GetReader(offset, SeekOrigin.Begin).ReadString();
        }

        /// <summary>
        /// Lazy: each step reads at the reader's current position, so another read on this object
        /// between steps moves it and breaks the walk.
        /// </summary>
        public IEnumerable<UniqueNameAndReferences> ReadAll()
        {
            var reader = GetReader(HeaderSize, SeekOrigin.Begin);
            var itemsCount = TotalRecords_ReadFromFile;
            for (var i = 0; i < itemsCount; i++)
            {
                var item = ReadItem(reader);
                yield return item;
            }
        }

        #endregion

        #region implementation

        /// <summary>
        /// Object numbers passed here must run 1..N with each added once, since EndBuild indexes
        /// the offsets array by number - 1.
        /// </summary>
        public void Add(string name, uint assosiatedNo)
        {
            if (null == trie)
            {
                trie = new Trie<uint>();
            }
            trie.Add(name, assosiatedNo);
            trieItemsCounter++;
        }

        public void EndBuild(SearcherFileBase_ValueType<long> offsetInNames)
        {
            if (null == trie)
            {
                trie = new Trie<uint>();
            }
            var dict = trie.ToDictionary();
            // The header count is the number of distinct names, not the number of objects; the
            // offsets file gets one record per Add call instead.
            var totalNames = (uint)dict.Count;
            var offsets = new long[trieItemsCounter];
            using (var writer = this.CreateWriterAndWriteHeader(totalNames))
            {
                foreach (var item in dict)
                {
                    var offset = writer.BaseStream.Position;
                    try
                    {
                        writer.Write(item.Key);
                    }
                    catch (EncoderFallbackException efe)
                    {
                        // On an encoding failure the name is passed through a UTF-16 encode and
                        // decode, and that result is written instead, with the record offset
                        // logged.
                        byte[] bytes = Encoding.Unicode.GetBytes(item.Key);
                        string new_item_key = Encoding.Unicode.GetString(bytes);
                        EventLog.AlternateLog(this.GetType().Name, string.Format("EncoderFallbackException: {0} Offset: '{1}'. Corrected name: '{2}'", efe.Message, offset, new_item_key));
                        writer.Write(new_item_key); 
                    }
                    writer.Write(item.Value.Count());
                    foreach (var no in item.Value)
                    {
                        writer.Write(no);
                        offsets[no - 1] = offset;
                    }
                }
            }

            using (var writer = offsetInNames.CreateWriterAndWriteHeader(trieItemsCounter))
            {
                foreach (var offset in offsets)
                {
                    writer.Write(offset);
                }
            }
            // Clearing the trie and counter lets the same object start a fresh build.
            trie = null;
            trieItemsCounter = 0;



        } 
        #endregion

        private UniqueNameAndReferences ReadItem(BinaryReader reader)
        {
            UniqueNameAndReferences item;
            item.Name = reader.ReadString();
            var nosCount = reader.ReadInt32();
            item.References = new List<uint>();
            for (var i = 0; i < nosCount; i++)
            {
                item.References.Add((uint)reader.ReadInt32());
            }
            return item;
        }
    }
}
