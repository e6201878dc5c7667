using System;
using System.Windows.Forms;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.DirectoryPicker.DPListView;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace PrineRexRestore.Controls.RestoreTree
{
    /// <summary>
    /// The folders of the backup open in the browse view, with ticks: the directory picker's tree
    /// over the backup's catalogue, showing the picked folder's files in the details list.
    /// </summary>
    public class RestoreDirectoryTree : BorderedPanel
    {
        private readonly CustomTreeView directoryTreeView = new CustomTreeView();
        private SelectJobController controller;

        public RestoreDirectoryTree()
        {
            directoryTreeView.Dock = DockStyle.Fill;
            directoryTreeView.BorderStyle = BorderStyle.None;
            Controls.Add(directoryTreeView);
        }

        public event Action<Exception> ErrorPopulatingDirectoryTree
        {
            add { directoryTreeView.ErrorPopulatingTree += value; }
            remove { directoryTreeView.ErrorPopulatingTree -= value; }
        }

        public DPListView FileDetailListView
        {
            get { return directoryTreeView.FileDetailListView; }
            set { directoryTreeView.FileDetailListView = value; }
        }

        public DirectoryPickerController DirectoryPickerController
        {
            get { return directoryTreeView.Controller; }
            set { directoryTreeView.Controller = value; }
        }

        /// <summary>
        /// Each backup the controller opens is shown.
        /// </summary>
        public SelectJobController Controller
        {
            get { return controller; }
            set
            {
                controller = value;
                if (controller != null)
                {
                    controller.SelectedBackupChanged += (sender, e) =>
                    {
                        DirectoryPickerController = controller.DirectoryPickerController;
                        if (controller.DirectoryPickerController != null)
                        {
                            directoryTreeView.PopulateDrives(new DirectoryPickerDisplayProperties(true, true, true, false));
                        }
                    };
                }
            }
        }
    }
}
