/*
 * Names a set of files by a path, a file specification and whether subfolders are included.
 */
namespace WelmeVio.VSSInterop
{
    public interface IFileDesc
    {
        string Path { get; }

        string FileSpec { get; }

        bool Recursive { get; }
    }
}
