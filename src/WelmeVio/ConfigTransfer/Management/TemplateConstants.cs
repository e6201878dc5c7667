/*
 * AES sizes in bits: 128 is AES's fixed block size, and 256 is its largest key size.
 */
namespace WelmeVio.ConfigTransfer.Management
{
    internal static class TemplateConstants
    {
        public const int AesKeySize = 256;
        public const int AesBlockSize = 128;
    }
}
