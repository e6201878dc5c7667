using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.FileCatalogue;

namespace WelmeVio.BA.Restore.Sources
{
    /// <summary>
    /// Builds the backup location a restore reads from when the user points it at another folder
    /// or at a tape drive. The destinations are bound to a DummyEngine, so nothing of them is saved.
    /// </summary>
    public static class SourceHelper
    {
        /// <summary>
        /// A folder location of the original's own type where the original has a destination path;
        /// otherwise a local folder (or drive, for an image backup) destination for the medium.
        /// An empty path gives none (the restore's alternate backup path cleared: the original
        /// location is read again).
        /// </summary>
        public static IBackupDestinationForFileCatalogues GetDestinationFromPath(string path, WelmeVio.FileCatalogue.FileCatalogue.MediumType medium, IBackupDestinationForFileCatalogues original)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            DummyEngine engine = new DummyEngine();
            IBackupDestinationWithDestinationPath destination;
            if (original is IBackupDestinationWithDestinationPath && original is BackupDestination)
                destination = (IBackupDestinationWithDestinationPath)Activator.CreateInstance(original.GetType(), engine.EngineCapabilities, engine);
            else if (medium == WelmeVio.FileCatalogue.FileCatalogue.MediumType.WinImage)
                destination = new LocalDriveForImaging(engine.EngineCapabilities, engine);
            else if (medium == WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local || medium == WelmeVio.FileCatalogue.FileCatalogue.MediumType.USB_HDD)
                destination = new LocalDirectoryForDirectory(engine.EngineCapabilities, engine);
            else
                destination = new LocalDirectoryForFile(engine.EngineCapabilities, engine);
            destination.DestinationPath = path;
            return (IBackupDestinationForFileCatalogues)destination;
        }

        /// <summary>
        /// A tape location reading from the named drive.
        /// </summary>
        public static IBackupDestinationForFileCatalogues GetDestinationFromTapeDevice(string driveName, string symbolicName)
        {
            DummyEngine engine = new DummyEngine();
            DirectTapeDrive tape = new DirectTapeDrive(engine.EngineCapabilities, engine);
            tape.DriveName = driveName;
            tape.SymbolicName = symbolicName;
            return tape;
        }
    }
}
