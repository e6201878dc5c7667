using System.Windows.Forms;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.DirectoryPicker.DPListView;

namespace PrineRexRestore.Controls.RestoreTree
{
    /// <summary>
    /// The files of the folder picked in the browse view's tree, with ticks.
    /// </summary>
    public class RestoreTreeDetails : UserControl
    {
        private readonly DPListView listView = new DPListView();
        private SelectJobController controller;

        public RestoreTreeDetails()
        {
            listView.Dock = DockStyle.Fill;
            listView.BorderStyle = BorderStyle.None;
            Controls.Add(listView);
        }

        public DPListView ListView
        {
            get { return listView; }
        }

        public DirectoryPickerController DPController
        {
            get { return listView.Controller; }
            set { listView.Controller = value; }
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
                    controller.SelectedBackupChanged += (sender, e) => DPController = controller.DirectoryPickerController;
                }
            }
        }
    }
}
