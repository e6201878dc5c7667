/*
 * Holds one file entry: its number, name, dates, size, parent directory number and path. Search
 * code first creates it with placeholder values and fills the fields in later, so each field is
 * only as complete as its caller made it.
 */
using System;
using WelmeVio.HyperV;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class File : IFileSystemObject
    {
        public File(uint fileNo, string name, DateTime created, DateTime modified, long size, uint dirNo, string path)
        {
            this.ObjectNo = fileNo;
            this.Name = name;
            this.Created = created;
            this.Modified = modified;
            this.Size = size;
            this.ParentNo = dirNo;
            this.Path = path;
        }

        #region IFileSystemObject Members

        public uint ObjectNo { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public uint ParentNo { get; set; }
        public string Path { get; set; }
        public long Name_PK { get; set;  }

        #endregion
    }
}
