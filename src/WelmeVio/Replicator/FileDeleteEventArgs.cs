using System;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Event data for when a file is about to be deleted.
    /// </summary>
    public class FileDeleteEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of the File Delete Event Args.
        /// </summary>
        /// <param name="filePath">The file path to which the event relates.</param>
        public FileDeleteEventArgs(Path filePath)
        {
            //---- Store the data.
            FilePath = filePath;
            
            //---- By default, the file can be deleted.
            CanDelete = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the path which has the delete event assigned to it.
        /// </summary>
        public Path FilePath { get; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the file can be deleted. The default
        /// value it true.
        /// </summary>
        public bool CanDelete { get; set; }

        #endregion
    }
}
