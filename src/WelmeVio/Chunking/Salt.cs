/*
 * Wraps salt bytes without a length check; a default instance yields a new array of KeyManager's
 * version-1 salt size.
 */
namespace WelmeVio.Chunking {

    struct Salt {

        readonly byte[] bytes;

        public Salt(byte[] bytes) {
            this.bytes = bytes;
        }

        public byte[] Bytes {
            get {
                return this.bytes ?? new byte[KeyManager.GetSaltSize(1)];
            }
        }
    }
}
