/*
 * Wraps salt bytes without a length check, since the salt size depends on the record version.
 */
namespace WelmeVio.Encryption
{
    public struct Salt
    {
        public Salt(byte[] bytes)
        {
            this.Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
