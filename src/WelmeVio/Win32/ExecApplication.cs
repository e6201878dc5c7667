/*
 * Holds a trimmed executable path; IsValid only checks that a file exists there, and a null
 * appPath throws in the constructor.
 */
namespace WelmeVio.Win32
{
    using System.IO;

    public class ExecApplication
    {
        public readonly string Path;

        public ExecApplication(string appPath)
        {
            Path  = appPath.Trim();
        }

        public bool IsValid
        {
            get
            {
                FileInfo fileInfo = new FileInfo(Path);

                if (fileInfo.Exists)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
