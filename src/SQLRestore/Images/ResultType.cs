/*
 * Enumerates result categories; Success is declared first, so it is the default value zero.
 */
namespace SQLRestore.Images
{
    public enum ResultType
    {
        Success,
        Failure,
        Forbidden,
        Warning,
        Information,
        SQL,
        SQLRestore,
        MinorWarning
    }
}
