/*
 * Orders catalogue IDs by their backup job run time, earliest first.
 */
using System;

namespace WelmeVio.FileCatalogue
{
    public class BackupJobRunTimeComparer : CatalogueIDComparer
    {
        public override int Compare(CatalogueID fv1, CatalogueID fv2)
        {
            return fv1.BackupJobRunTime.CompareTo(fv2.BackupJobRunTime);
        }
    }
}
