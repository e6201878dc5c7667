/*
 * Three-level outcome; All is the first, zero-valued member and so the default.
 */
namespace WelmeVio.VSSInterop
{
    public enum VssSuccessStatus
    {
        All,
        Some,
        None
    }
}
