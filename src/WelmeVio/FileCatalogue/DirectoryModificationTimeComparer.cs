namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// comparer that compares the fileInfo instance of RecordInCatalogue to sort it by last modification time of the respective directory
    /// </summary>
    public class DirectoryModificationTimeComparer : RecordInCatalogueComparer
    {
        /// <summary>
        /// Orders records by the modification time of their directory, earliest first.
        /// </summary>
        public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
        {
            return fv1.DirectoryInfo.ModificationTime.CompareTo(fv2.DirectoryInfo.ModificationTime);
        }
    }
}
