/*
 * Read-only lock, protection and conversion state of an encryptable volume, plus a StartPrepare
 * operation.
 */
namespace WelmeVio.BitLocker
{
    public interface IEncryptableVolume
    {
        void StartPrepare();

        LockStatus LockStatus { get; }

        ProtectionStatus ProtectionStatus { get; }

        ConversionStatus ConversionStatus { get; }

        uint ConversionPercentage { get; }
    }
}
