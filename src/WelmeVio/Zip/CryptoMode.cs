/*
 * Selects whether a crypto operation encrypts (0) or decrypts (1).
 */
namespace WelmeVio.Zip
{
    public enum CryptoMode : int
    {
        Encrypt = 0,
        Decrypt = 1
    }
}
