/*
 * Orders catalogue records by the text of their parent directory path using culture-sensitive
 * string comparison, so records in one directory compare equal.
 */
using System;

namespace WelmeVio.FileCatalogue
{
    // Inheritors: none
    public class FileDirectoryComparer : RecordInCatalogueComparer
    {
        public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
        {
            return fv1.FullPath.Parent.ToString().CompareTo(fv2.FullPath.Parent.ToString());
        }
    }
}
