/*
 * Lists the kinds of source problem, with None as the default zero value.
 */
namespace WelmeVio.BA.Restore.Sources
{
    public enum SourceProblemType
    {
        None,
        ConnectionFailed,
        CatalogueMissing,
        PasswordRequired
    }
}
