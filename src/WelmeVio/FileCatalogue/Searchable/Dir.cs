using System;
using WelmeVio.HyperV;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class Dir : IFileSystemObject
    {
        /// <summary>
        /// Constructor for a directory. Unlike the File class, we always provide parent number of 0
        /// becaue we will need to further process the folders in the extraction process.
        /// </summary>
        public Dir(uint dirNo, string name, DateTime created, DateTime modified, string path)
        {
            this.ObjectNo = dirNo;
            this.Name = name;
            this.Created = created;
            this.Modified = modified;
            // Directories always have a size of zero.
            this.Size = 0;
            this.Path = path;
        }

        /// <summary>
        /// Constructor for a directory used in searching.
        /// </summary>
        public Dir(uint dirNo, string name, DateTime created, DateTime modified, uint parentNo)
        {
            this.ObjectNo = dirNo;
            this.Name = name;
            this.Created = created;
            this.Modified = modified;
            this.Size = 0;
            this.ParentNo = parentNo;
        }

        #region IFileSystemObject Members

        public uint ObjectNo { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public uint ParentNo { get; set; }
        public string Path { get; set; }
        public long Name_PK { get; set; }

        #endregion
    }
}
