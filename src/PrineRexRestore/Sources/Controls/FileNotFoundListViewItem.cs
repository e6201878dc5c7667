/*
 * Declares a ListViewItem subclass that adds no members of its own.
 */
using System.Windows.Forms;

namespace PrineRexRestore.Sources.Controls
{
    public class FileNotFoundListViewItem : ListViewItem
    {
    }
}
