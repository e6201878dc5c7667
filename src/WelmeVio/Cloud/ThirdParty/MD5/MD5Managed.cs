using System.Security.Cryptography;

namespace WelmeVio.Cloud.ThirdParty.MD5
{
    /// <summary>
    /// MD5 as a HashAlgorithm of its own, so chunk hashing does not depend on which MD5
    /// implementation the machine's crypto configuration picks; the rounds run in the framework's MD5.
    /// </summary>
    public class MD5Managed : HashAlgorithm
    {
        private readonly System.Security.Cryptography.MD5 _md5 = System.Security.Cryptography.MD5.Create();

        public MD5Managed()
        {
            HashSizeValue = 128;
        }

        public override void Initialize()
        {
            _md5.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            _md5.TransformFinalBlock(new byte[0], 0, 0);
            var hash = _md5.Hash;
            _md5.Initialize();
            return hash;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _md5.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
