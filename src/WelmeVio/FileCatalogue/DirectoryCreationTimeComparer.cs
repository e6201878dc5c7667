namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// comparer that compares the fileInfo instance of RecordInCatalogue to sort it by creattion time of the respective directory
    /// </summary>
    public class DirectoryCreationTimeComparer : RecordInCatalogueComparer
    {
        /// <summary>
        /// Orders records by the creation time of their directory, earliest first.
        /// </summary>
        public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
        {
            return fv1.DirectoryInfo.CreationTime.CompareTo(fv2.DirectoryInfo.CreationTime);
        }
    }
}
