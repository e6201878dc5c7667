/*
 * Failure reasons for web service calls; Unknown comes first, so it is the enum's default value of
 * zero.
 */
namespace WelmeVio.ConfigTransfer.Web
{
    public enum WebServiceErrorCode
    {
        Unknown,
        InvalidData,
        InvalidProductKey,
        InvalidRequestMethod,
        KeyGenerationError,
        MachineNotRegistered,
        PairExpired,
        PairNeverIssued,
        Timeout
    }
}
