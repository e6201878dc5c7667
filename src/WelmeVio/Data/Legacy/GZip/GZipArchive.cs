using System;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Storage;

namespace WelmeVio.Data.Legacy.GZip
{
    /// <summary>
    /// Manages information in a gzip archive file.
    /// </summary>
    public class GZipArchive : GZippedFolder, IBatchUpdateable
    {
        //===================================================================
        // Constructors
        //===================================================================
        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipArchive class using the default 
        /// WelmeVio.Data.Legacy.Utils.Storage.StorageHandler temporary folder.
        /// </summary>
        /// <remarks>The WelmeVio.Data.Legacy.FileSystem.AbstractFile parameter can specify a file that is on disk, 
        /// in a WelmeVio.Data.Legacy.FileSystem.MemoryFolder, or comes from an other type of storage.</remarks>
        public GZipArchive(AbstractFile gzipFile) : base(gzipFile) {}

        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipArchive class using the WelmeVio.Data.Legacy.FileSystem.FileSystemEvents 
        /// instance provided for the temporary files.
        /// </summary>
        /// <remarks>The WelmeVio.Data.Legacy.FileSystem.AbstractFile parameter can specify a file that is on disk, 
        /// in a WelmeVio.Data.Legacy.FileSystem.MemoryFolder, or comes from an other type of storage.</remarks>
        public GZipArchive(FileSystemEvents events, object userData, AbstractFile gzipFile) : base(events, userData, gzipFile) {}

        /// <summary>
        /// Initializes a new instance of the WelmeVio.Data.Legacy.GZip.GZipArchive class using the WelmeVio.Data.Legacy.GZip.GZipStorageHandler 
        /// instance provided.
        /// </summary>
        internal GZipArchive(GZipStorageHandler handler) : base(handler) {}


        //===================================================================
        // Class properties
        //===================================================================
        /// <summary>
        /// The batch-updateable instance of the archive.
        /// </summary>
        protected override IBatchUpdateable BatchUpdateable
        {
            // The archive is its own batch-update target.
            get{ return this; }
        }

        //===================================================================
        // Public properties
        //===================================================================
        /// <summary>
        /// Gets or sets a value indicating whether multiple AbstractFile objects can be added to the gzip archive.
        /// </summary>
        /// <remarks>Since the gzip component only support one file per archive, this value should never be changed.</remarks>
        public static bool AllowMultipleFiles
        {
            // This is static and is passed straight to GZipStorageHandler, so a change affects
            // every gzip archive in the process.
            get { return GZipStorageHandler.AllowMultipleFiles; }
            set { GZipStorageHandler.AllowMultipleFiles = value; }
        }

        /// <summary>
        /// Gets or sets the default temporary folder. This folder is uses to 
        /// store the temporary files created by the archive.
        /// </summary>
        public static AbstractFolder DefaultTempFolder
        {
            // This is shared with StorageHandler, so it applies to every archive that has no
            // folder of its own.
            get { return StorageHandler.DefaultTempFolder; }
            set { StorageHandler.DefaultTempFolder = value; }
        }

        /// <summary>
        /// Gets or sets the temporary folder. This folder is used to store the temporary files created by the archive.
        /// </summary>
        public AbstractFolder TempFolder
        {
            get { return GZipHandler.TempFolder; }
            set { GZipHandler.TempFolder = value; }
        }


        //===================================================================
        // IBatchUpdateable methods
        //===================================================================
        /// <summary>
        /// Causes the WelmeVio.Data.Legacy.FileSysytem.IBatchUpdateable instance to refresh its data while delaying 
        /// the execution of the update until the WelmeVio.Data.Legacy.FileSysytem.IBatchUpdateable.EndUpdate method is called.
        /// </summary>
        public void BeginUpdate()
        {
            // With a null session, no events are reported for this batch.
            GZipHandler.BeginUpdate(null);
        }

        /// <summary>
        /// Causes the WelmeVio.Data.Legacy.FileSysytem.IBatchUpdateable instance to refresh its data using the FileSystemEvents instance provided
        /// while delaying the execution of the update until the WelmeVio.Data.Legacy.FileSysytem.IBatchUpdateable.EndUpdate method is called.
        /// </summary>
        public void BeginUpdate(FileSystemEvents events, object userData)
        {
            if (events == null)
                throw new ArgumentNullException("events");

            // Each call creates a new session from the events, using this archive and the user
            // data.
            GZipHandler.BeginUpdate(events.CreateSession(this, userData));
        }

        /// <summary>
        /// Commits the changes as created by the preceding <see cref="BeginUpdate()"/> call 
        /// and resumes normal processing of updates to the instance.
        /// </summary>
        public void EndUpdate()
        {
            // This should be paired with the preceding BeginUpdate so the delayed changes are
            // committed.
            GZipHandler.EndUpdate(null);
        }

        /// <summary>
        /// Commits the changes as created by the preceding <see cref="BeginUpdate(FileSystemEvents, object)"/> call
        /// and resumes normal processing of updates to the instance.
        /// </summary>
        public void EndUpdate(FileSystemEvents events, object userData)
        {
            if (events == null)
                throw new ArgumentNullException("events");

            GZipHandler.EndUpdate(events.CreateSession(this, userData));
        }
    }
}
