using System.Windows.Forms;
using WelmeVio.BA.IO.VolumePicker;
using WelmeVio.Text;

namespace WelmeVio.IO.Controls
{
    /// <summary>
    /// Shows the details of the volume picked in the volume list: name, mount point, file system
    /// and sizes.
    /// </summary>
    public class VolumeDetailsControl : UserControl
    {
        private readonly ListView listView = new ListView();
        private VolumeDetails details;

        public VolumeDetailsControl()
        {
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.HeaderStyle = ColumnHeaderStyle.None;
            listView.FullRowSelect = true;
            listView.Columns.Add(string.Empty, 120);
            listView.Columns.Add(string.Empty, 300);
            Controls.Add(listView);
        }

        public VolumeDetails Details
        {
            get { return details; }
            set
            {
                details = value;
                listView.Items.Clear();
                AddRow("Volume", details.volume);
                AddRow("Mount point", details.mountPoint);
                AddRow("File system", details.filesystem);
                AddRow("Total size", SimpleByteSizeFormatter.FormatSize(details.totalSpace));
                AddRow("Used space", SimpleByteSizeFormatter.FormatSize(details.usedSpace));
                AddRow("Free space", SimpleByteSizeFormatter.FormatSize(details.freeSpace));
            }
        }

        private void AddRow(string name, string value)
        {
            listView.Items.Add(new ListViewItem(new[] { name, value ?? string.Empty }));
        }
    }
}
