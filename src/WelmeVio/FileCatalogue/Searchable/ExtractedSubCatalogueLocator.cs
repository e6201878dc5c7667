using System.IO;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class ExtractedSubCatalogueLocator
    {
        public static readonly string strExtractionRootFolderName = "PrineRex.SearchIndexes";

        /// <summary>
        /// The create argument is ignored here; only ComposeLocation creates folders.
        /// </summary>
        public static string GetExtractionRootLocation(bool create)
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), strExtractionRootFolderName);
        }

        /// <summary>
        /// Maps the catalogue folder from under the data path into the temp index root, then
        /// appends the catalogue name and the subcatalogue. For example &lt;Data&gt;\Cat\job.cat
        /// with id "PC1" becomes &lt;Temp&gt;\PrineRex.SearchIndexes\Cat\job\PC1.
        /// </summary>
        public static string ComposeLocation(string catalogueFullPath, string subCatalogueName, bool create)
        {
            string catName = System.IO.Path.GetFileNameWithoutExtension(catalogueFullPath);
            WelmeVio.Traverser.Path catalogueFolder = WelmeVio.Traverser.Path.FromString(System.IO.Path.GetDirectoryName(catalogueFullPath));
            WelmeVio.Traverser.Path tempRootFolder = WelmeVio.Traverser.Path.FromString(GetExtractionRootLocation(create));
            WelmeVio.Traverser.Path instanceFolder = WelmeVio.Traverser.Path.FromString(BasicPreferences.GetInstance().DataPath);
            string folderLocation = System.IO.Path.Combine(catalogueFolder.Reparent(instanceFolder, tempRootFolder).LogicalPath, catName, subCatalogueName);
            if (create)
                Directory.CreateDirectory(folderLocation);

            return folderLocation;
        }
    }
}
