/*
 * Rebuilds a directory's full path from the directory names file by following parent numbers up to
 * a volume root.
 */
using System.IO;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public class Dirs_UniqueNames : SearcherFileBase_UniqueNames
    {
        public Dirs_UniqueNames(string catalogueLocation, string fileName)
            : base(catalogueLocation, fileName)
        {
        }

        public string ReadPath(uint dirNo, SearcherFileBase_Long dirsOffset, SearcherFileBase_Uint dirsParents)
        {
            // Number 0 stands for no directory, so the result is empty.
            if (0 == dirNo)
            {
                return "";
            }
            var dirOffset = dirsOffset.ReadDetails(dirNo);
            var dirParentNo = dirsParents.ReadDetails(dirNo);
            var dirName = ReadName(dirOffset);
            if (0 == dirParentNo)
            {
                return dirName + @"\";
            }
            // Recurses up the parents: for dir 3 "b" under dir 2 "a" under root dir 1 "C:", this
            // yields "C:\" then "C:\a" then "C:\a\b" on Windows.
            return Path.Combine(ReadPath(dirParentNo, dirsOffset, dirsParents), dirName);
        }
    }
}
