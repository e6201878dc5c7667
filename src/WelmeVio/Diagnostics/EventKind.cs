/*
 * Classifies diagnostic events as Intentional, Erroneous or Other.
 */
namespace WelmeVio.Diagnostics
{
    public enum EventKind
    {
        Intentional,
        Erroneous,
        Other
    }
}
