/*
 * Holds a trimmed icon path; IsValid requires an existing file whose extension is exactly ".ico",
 * and because the comparison is case-sensitive, ".ICO" fails.
 */
namespace WelmeVio.Win32
{
    using System.IO;

    public class ProgramIcon
    {
        public readonly string IconPath;

        public ProgramIcon(string iconPath)
        {
            IconPath  = iconPath.Trim();
        }

        public bool IsValid
        {
            get
            {
                FileInfo fileInfo = new FileInfo(IconPath);

                if (fileInfo.Exists &&
                    fileInfo.Extension == ".ico")
                {
                    return true;
                }

                return false;
            }
        }
    }
}
