/*
 * Writer error kinds numbered from zero, so STATUS_NOT_AVAILABLE is the default value.
 */
namespace WelmeVio.VSSInterop
{
    public enum VssWriterError
    {
        STATUS_NOT_AVAILABLE,
        INCONSISTENTSNAPSHOT,
        OUTOFRESOURCES,
        TIMEOUT,
        RETRYABLE,
        NONRETRYABLE,
        NOT_RESPONDING
    }
}
