/*
 * Orders catalogue records by the creation time of their files, earliest first, through DateTime
 * comparison.
 */
using System;

namespace WelmeVio.FileCatalogue
{
    // Inheritors: none
    public class FileCreationTimeComparer : RecordInCatalogueComparer
    {
        public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
        {
            return fv1.FileInfo.CreationTime.CompareTo(fv2.FileInfo.CreationTime);
        }
    }
}
