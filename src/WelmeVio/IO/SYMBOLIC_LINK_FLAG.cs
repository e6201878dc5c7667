/*
 * Symbolic-link target kind: File = 0, Directory = 1.
 */
namespace WelmeVio.IO
{
    public enum SYMBOLIC_LINK_FLAG
    {
        File = 0,
        Directory = 1
    }
}
