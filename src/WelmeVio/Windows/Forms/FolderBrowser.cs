using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.IO;

namespace WelmeVio.Windows.Forms
{
    /// <summary>
    /// Lets the user pick a folder, starting at a shell folder or at a path. Path holds the folder
    /// chosen, or is empty where the user cancelled.
    /// </summary>
    public class FolderBrowser
    {
        [LocalizedSetting]
        public static string lsInvalidSelection = "Please select a folder on a drive or a network share.";

        static FolderBrowser()
        {
            LocalizedSettings.Load(typeof(FolderBrowser));
        }

        private readonly SpecialFolderType root;
        private readonly string startPath;
        private readonly string description;
        private readonly FolderBrowserFlags flags;

        public FolderBrowser(SpecialFolderType root, string description, FolderBrowserFlags flags = FolderBrowserFlags.None)
        {
            this.root = root;
            this.description = description;
            this.flags = flags;
            this.Path = string.Empty;
        }

        public FolderBrowser(string startPath, string description, FolderBrowserFlags flags = FolderBrowserFlags.None)
            : this(SpecialFolderType.None, description, flags)
        {
            this.startPath = startPath;
        }

        /// <summary>
        /// The folder selected when the browser opens (where no start path was given).
        /// </summary>
        public string DefaultSelection { get; set; }

        /// <summary>
        /// The folder chosen; empty where the user cancelled.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// True where the folder chosen is on a network share (\\server\share...).
        /// </summary>
        public bool IsNetworkPath
        {
            get { return Path.StartsWith(@"\\"); }
        }

        /// <summary>
        /// Shows the browser; true where the user chose a folder.
        /// </summary>
        public bool Show(IWin32Window owner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = (flags & FolderBrowserFlags.NoNewFolder) == 0;
                switch (root)
                {
                    case SpecialFolderType.Desktop:
                        dialog.RootFolder = Environment.SpecialFolder.Desktop;
                        break;
                    case SpecialFolderType.MyDocuments:
                        dialog.RootFolder = Environment.SpecialFolder.MyDocuments;
                        break;
                    case SpecialFolderType.MyComputer:
                        dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                        break;
                    case SpecialFolderType.NetworkNeighborhood:
                    case SpecialFolderType.NetConnections:
                        dialog.RootFolder = Environment.SpecialFolder.NetworkShortcuts;
                        break;
                }
                string selection = string.IsNullOrEmpty(startPath) ? DefaultSelection : startPath;
                if (!string.IsNullOrEmpty(selection))
                {
                    // A bare drive ("E:") starts at its root.
                    dialog.SelectedPath = selection.EndsWith(":") ? selection + @"\" : selection;
                }
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    Path = dialog.SelectedPath ?? string.Empty;
                    return Path.Length > 0;
                }
                Path = string.Empty;
                return false;
            }
        }
    }
}
