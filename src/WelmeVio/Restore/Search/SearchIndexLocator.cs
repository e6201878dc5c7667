using System.IO;
using System.Security;


using WelmeVio.Traverser;
using WelmeVio.Preferences;
using WelmeVio.Zip;
using Path = WelmeVio.Traverser.Path;



namespace WelmeVio.Restore.Search
{
    /// <summary>
    /// Finds where search index files live next to a catalogue.
    /// </summary>
    public class SearchIndexLocator
    {
        public static string ComposeIndexFileFullPath(string catalogueFullPath, string extention)
        {
            string fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(catalogueFullPath);
            string folder = CreateFolderForIndexFile(catalogueFullPath, true);
            return System.IO.Path.Combine(folder, fileNameWithoutExt + extention);
        }


        /// <summary>
        /// Creates the folder for index file: the folder of the catalogue file.
        /// 1) check if location of index file is not within of the BackupProductData folder (where we store preferences & settings)
        ///    - this should never be the case!! If is - will reparent index folder to be in the temp folder...
        /// </summary>
        public static string CreateFolderForIndexFile(string catalogueFullPath, bool create)
        {
            // The index normally sits in the catalogue's folder, moved to a temp folder if that
            // folder lies under the product data folder.
            Path folderPath = Path.FromString(System.IO.Path.GetDirectoryName(catalogueFullPath));
            Path tempPath = Path.FromString(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PrineRex.SearchIndexes"));

            BasicPreferences prefs = BasicPreferences.GetInstance();
            Path productDataFolderPath = Path.FromString(prefs.DataPath);

            #region point (1)
            if (folderPath.IsSubPath(productDataFolderPath))
            {
                folderPath= folderPath.Reparent(productDataFolderPath, tempPath);
            }
            #endregion

            if (create && !Directory.Exists(folderPath.LogicalPath))
                WelmeVio.Zip.Utilities.CreateFullDirectory(folderPath);

            return folderPath.LogicalPath;
        }
    }

}
