/*
 * Builds what a tree or detail view shows for one file: its name, its full path, an image key
 * taken from the extension, and detail strings for name, type, size and modification time. The
 * column headings come from static fields marked as localized settings, which the static
 * constructor loads. They are cached on first request in the same order as the Details array, so
 * each heading lines up with its value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.Windows.Forms;

namespace WelmeVio.Traverser
{
    /// <summary>
    /// FileTreeLeaf is used for representing a FileLeaf or FolderLeaf in the <see cref="ITreeLeaf"/> model 
    /// and also provide information to <see cref="DetailView"/>.
    /// </summary>
    public class FileTreeLeaf : ITreeLeaf
    {
        #region Private Fields

        public const string DEFAULT_IMAGE_KEY = "File";

        [LocalizedSetting]
        private static string nameHeading = "Name";

        [LocalizedSetting]
        private static string typeHeading = "Type";

        [LocalizedSetting]
        private static string sizeHeading = "Size";

        [LocalizedSetting]
        private static string lastModifiedHeading = "Last modified";

        private const string STR_ExceptionCreatingFileNode = "Exception creating FileTreeLeaf ";

        private string name;
        private string fullPath;
        private string[] details;
        private string imageKey = DEFAULT_IMAGE_KEY;

        private static string[] detailHeadings;

        #endregion Private Fields

        #region Static Constructor

        static FileTreeLeaf()
        {
            // Runs once before the type is first used, so the marked heading fields are loaded
            // before DetailHeadingsForFile builds its cached array.
            LocalizedSettings.Load(typeof(FileTreeLeaf));
        }

        #endregion Static Constructor

        #region Public Constructors

        public FileTreeLeaf(string basePath, KeyValuePair<Path.Component, FileInfo> filePair)
        {
            this.name = filePair.Key.Name;
            // SetUp reads fullPath for the extension and shell type name, so it must be set before
            // SetUp is called.
            this.fullPath = System.IO.Path.Combine(basePath, filePair.Key.Name);

            SetUp(filePair);
        }

        #endregion Public Constructors

        #region Private Methods

        void SetUp(KeyValuePair<Path.Component, FileInfo> filePair)
        {
            // If any step throws, the exception is logged and details stays null, while imageKey
            // keeps whatever value it had reached.
            try
            {
                string extension = System.IO.Path.GetExtension(fullPath);
                if (!string.IsNullOrEmpty(extension))
                {
                    // GetExtension keeps the leading dot, so "report.pdf" gives the key ".pdf"; a
                    // file without an extension keeps the "File" default.
                    imageKey = extension;
                }

                string fileTypeName = ShellHelper.GetFileTypeName(fullPath);
                string fileSize = SimpleByteSizeFormatter.FormatSize(filePair.Value.Size);
                // DateTime.MinValue is treated as an absent time and shown as "unknown".
                var lastModified = filePair.Value.ModificationTime > DateTime.MinValue ? filePair.Value.ModificationTime.ToString() : "unknown";
                this.details = new string[] { this.name, fileTypeName, fileSize, lastModified };

            }
            catch (Exception ex)
            {
                EventLog.UnsavedLog(STR_ExceptionCreatingFileNode + ex.ToString());
            }
        }

        #endregion Private Methods

        #region ITreeLeaf Members

        public string ToolTipText
        {
            get { return String.Empty; }
        }

        public string Name { get { return this.name; } }

        public string FullPath { get { return this.fullPath; } }

        public string[] Details { get { return this.details; } }

        public string ImageKey { get { return this.imageKey; } }

        public static string[] DetailHeadingsForFile
        {
            get
            {
                // The array is built only once, so later changes to the heading fields are not
                // reflected in it.
                if (detailHeadings == null)
                {
                    detailHeadings = new[] { nameHeading, typeHeading, sizeHeading, lastModifiedHeading };
                }
                return detailHeadings;
            }
        }
        public string[] DetailHeadings
        {
            // Every instance returns the same shared static array, so writing into it changes the
            // headings for all file leaves.
            get { return DetailHeadingsForFile; }
        }

        #endregion ITreeLeaf Members
    }
}
