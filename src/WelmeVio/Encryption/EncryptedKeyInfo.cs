/*
 * Holds a password-wrapped key record and reads or writes it in a fixed binary order: version,
 * salt, password-check hash, IV, then the encrypted key with a length prefix. KeyManager creates
 * records through the internal constructor, which stamps CurrentVersion. ReadFromBinary uses the
 * private constructor to keep the version found in the stream, so older records still get their
 * own salt size and iteration count.
 */
using System;
using System.IO;

namespace WelmeVio.Encryption
{
    public class EncryptedKeyInfo
    {
        internal const int CurrentVersion = 1;

        private EncryptedKeyInfo(int version, Salt salt, Hash passwordCheckHash, IV iv, byte[] encryptedKey)
        {
            this.Version = version;
            this.Salt = salt;
            this.PasswordCheckHash = passwordCheckHash;
            this.IV = iv;
            this.EncryptedKey = encryptedKey;
        }

        internal EncryptedKeyInfo(Salt salt, Hash passwordCheckHash, IV iv, byte[] encryptedKey)
            : this(CurrentVersion, salt, passwordCheckHash, iv, encryptedKey)
        {
        }

        public int Version { get; }
        public Salt Salt { get; }
        public Hash PasswordCheckHash { get; }
        public IV IV { get; }
        public byte[] EncryptedKey { get; }

        public void WriteToBinary(BinaryWriter bw)
        {
            bw.Write(this.Version);
            // The salt is written without a length prefix, so the reader gets its size from the
            // version: 8 bytes for version 0, 32 otherwise.
            bw.Write(this.Salt.Bytes);
            bw.Write(this.PasswordCheckHash.Bytes);
            bw.Write(this.IV.Bytes);
            bw.Write(EncryptedKey.Length);
            bw.Write(EncryptedKey);
        }

        public static EncryptedKeyInfo ReadFromBinary(BinaryReader br)
        {
            var version = br.ReadInt32();

            // Only newer versions are rejected; older ones are read with their own sizes.
            if (version > CurrentVersion)
            {
                throw new ApplicationException($"EncryptedKeyInfo: Unsupported file format version {version} > {CurrentVersion}");
            }

            var salt = new Salt(br.ReadBytes(KeyManager.GetSaltSize(version)));
            // If the stream ends early, ReadBytes returns fewer bytes and the Hash or IV
            // constructor throws ArgumentException.
            var hash = new Hash(br.ReadBytes(32));
            var iv = new IV(br.ReadBytes(16));
            var encryptedKeyLength = br.ReadInt32();
            var encryptedKey = br.ReadBytes(encryptedKeyLength);

            return new EncryptedKeyInfo(version, salt, hash, iv, encryptedKey);
        }
    }
}
