/*
 * Three-valued answer: Yes = 0, No = 1, Undefined = 2.
 */
namespace WelmeVio.Commands
{
    public enum TriState
    {
        Yes,
        No,
        Undefined
    }
}
