/*
 * Holds a salt, a password-check hash, an IV and an encrypted key, and serializes them to and from
 * a binary stream. WriteToBinary writes the fields in a fixed order, and ReadFromBinary reads them
 * back in that same order; only the key array carries a length prefix.
 */
using System;
using System.IO;
using WelmeVio.Encryption;

namespace WelmeVio.Chunking
{
    public class EncryptedKeyInfo
    {
        /// <summary>
        /// Each instance built through the four-argument constructor is stamped with this version,
        /// and ReadFromBinary rejects any stream whose version is higher.
        /// </summary>
        internal const int CurrentVersion = 1;

        private readonly int version;
        private readonly Salt salt;
        private readonly ChunkHash passwordCheckHash;
        private readonly IV iv;
        private readonly byte[] encryptedKey;

        private EncryptedKeyInfo( int version, Salt salt, ChunkHash passwordCheckHash, IV iv, byte[] encryptedKey )
        {
            this.version = version;
            this.salt = salt;
            this.passwordCheckHash = passwordCheckHash;
            this.iv = iv;
            this.encryptedKey = encryptedKey;
        }

        internal EncryptedKeyInfo( Salt salt, ChunkHash passwordCheckHash, IV iv, byte[] encryptedKey )
            : this( CurrentVersion, salt, passwordCheckHash, iv, encryptedKey )
        {
        }

        internal int Version { get { return this.version; } }
        internal Salt Salt { get { return this.salt; } }
        public ChunkHash PasswordCheckHash { get { return this.passwordCheckHash; } }
        internal IV IV { get { return this.iv; } }
        public byte[] EncryptedKey { get { return this.encryptedKey; } }

        public void WriteToBinary( BinaryWriter bw )
        {
            bw.Write( this.Version );
            bw.Write( this.Salt.Bytes );
            bw.Write( this.PasswordCheckHash.Bytes );
            bw.Write( this.IV.Bytes );
            // Only the key gets a length prefix; salt, hash and IV are written raw, so their
            // lengths must match what ReadFromBinary reads.
            bw.Write( this.EncryptedKey.Length );
            bw.Write( this.EncryptedKey );
        }

        public static EncryptedKeyInfo ReadFromBinary( BinaryReader br )
        {
            var version = br.ReadInt32();
            // Older versions are accepted; a stream stamped 2 while CurrentVersion is 1 throws
            // here.
            if ( version > CurrentVersion )
            {
                throw new ApplicationException( string.Format( "EncryptedKeyInfo: Unsupported file format version {0} > {1}", version, CurrentVersion ) );
            }

            // The salt length is looked up from the stored version rather than fixed.
            var salt = new Salt( br.ReadBytes( KeyManager.GetSaltSize( version ) ) );
            var passwordCheckHash = new ChunkHash( br.ReadBytes( 32 ) );
            var iv = new IV( br.ReadBytes( 16 ) );
            var eksLength = br.ReadInt32();
            var encryptedKey = br.ReadBytes( eksLength );
            return new EncryptedKeyInfo( version, salt, passwordCheckHash, iv, encryptedKey );
        }
    }
}
