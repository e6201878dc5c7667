/*
 * Lists the outcomes of checking a restore source, with Unknown as the default zero value.
 */
namespace WelmeVio.BA.Restore.RestoreObjects
{
    public enum RestoreSourceCheckType
    {
        Unknown,
        Success,
        FileDateMismatch,
        FilesNotFound
    }
}
