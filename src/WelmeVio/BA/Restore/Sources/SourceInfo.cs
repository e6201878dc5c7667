using WelmeVio.FileCatalogue;

namespace WelmeVio.BA.Restore.Sources
{
    /// <summary>
    /// The backup a restore reads from: its catalogue, where the backup is now (the catalogue's
    /// own location until the user points elsewhere) and the password the user gave for it.
    /// </summary>
    public class SourceInfo
    {
        WelmeVio.FileCatalogue.FileCatalogue catalogue;
        IBackupDestinationForFileCatalogues location;
        string password;

        public SourceInfo(WelmeVio.FileCatalogue.FileCatalogue catalogue)
        {
            this.catalogue = catalogue;
            if (catalogue != null) location = catalogue.BackupDestination;
        }

        public WelmeVio.FileCatalogue.FileCatalogue Catalogue
        {
            get { return catalogue; }
        }
        public IBackupDestinationForFileCatalogues Location
        {
            get { return location; }
            set { location = value; }
        }
        public WelmeVio.FileCatalogue.FileCatalogue.MediumType Medium
        {
            get { return catalogue.Medium; }
        }
        public string Label
        {
            get { return catalogue.Label; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
