/*
 * Reduces each given path to its file name through FileInfo.Name, keeping input order and
 * duplicates; C:\Apps\tool.exe becomes tool.exe.
 */
namespace WelmeVio.Win32
{
    using System.IO;
    using System.Collections.Generic;

    public class OpenWithList
    {
        public readonly string[] List;

        public OpenWithList(string[] openWithPaths)
        {
            List<string> lst = new List<string>();
            FileInfo fi;
            foreach (string owp in openWithPaths)
            {
                fi = new FileInfo(owp);
                lst.Add(fi.Name);
            }
            List = lst.ToArray();
        }
    }
}
