/*
 * Maps one row of the Files table: the file name is the key, compared case-insensitively through
 * the NoCase collation, and the hash is stored as raw bytes. The Hash property converts between
 * the two forms.
 */
namespace WelmeVio.BA.IntegrityData
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using SQLite.CodeFirst;
    using WelmeVio.Encryption;

    [Table("Files")]
    public class FileIntegrityInfo
    {
        public FileIntegrityInfo()
        {
        }

        public FileIntegrityInfo(string fileName, Hash hash = null)
        {
            this.FileName = fileName;
            this.Hash = hash;
        }

        [Key]
        [Collate(CollationFunction.NoCase)]
        [Column(TypeName = "VARCHAR")]
        [StringLength(int.MaxValue)]
        public string FileName { get; private set; }

        [Column(TypeName = "blob")]
        public byte[] HashBytes { get; private set; }

        [NotMapped]
        public Hash Hash
        {
            get
            {
                return this.GetHash();
            }

            internal set
            {
                this.SetHash(value);
            }
        }

        /// <summary>
        /// Null or zero-length bytes read back as Hash.Empty, so this never returns null.
        /// </summary>
        private Hash GetHash()
        {
            Hash result = Hash.Empty;
            if (this.HashBytes != null && this.HashBytes.Length > 0)
            {
                result = new Hash(this.HashBytes.Length, this.HashBytes);
            }

            return result;
        }

        /// <summary>
        /// A null hash is stored as the bytes of Hash.Empty.
        /// </summary>
        private void SetHash(Hash hash)
        {
            this.HashBytes = (hash == null ? Hash.Empty : hash).Bytes;
        }

    }
}
