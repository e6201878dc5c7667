using System.Collections.Generic;
using WelmeVio.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPListView
{
    /// <summary>
    /// A Comparer that sorts directories at the top of the list only when sorted by name.
    /// </summary>
    public sealed class CustomListViewItemComparer : ListViewItemComparer, IComparer<CustomListViewItem>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CustomListViewItemComparer()
            : base()
        {
        }

        /// <summary>
        /// Creates a comparer, and sets the column to sort to the given value.
        /// </summary>
        /// <param name="column">The column that defines sorting.</param>
        public CustomListViewItemComparer(int column)
            : base(column)
        {
        }

        /// <summary>
        /// Creates a comparer that will sort the column at the given index.
        /// </summary>
        /// <param name="column">The column that defines sorting.</param>
        /// <param name="reverse">Indicates whether the sort default sort order is reversed.</param>
        public CustomListViewItemComparer(int column, bool reverse)
            : base(column, reverse)
        {
        }

        /// <summary>
        /// Creates a comparer that will extend the sorting to include the columns at the given indexes.
        /// </summary>
        /// <param name="column">The column that defines sorting.</param>
        /// <param name="reverse">Indicates whether the sort default sort order is reversed.</param>
        /// <param name="tieBreakerColumns">An array containing indexes of columns to incorporate into the sort for items where the main sort value has no difference.</param>
        public CustomListViewItemComparer(int column, bool reverse, params int[] tieBreakerColumns)
            : base(column, reverse, tieBreakerColumns)
        {
        }

        #region ListViewItemComparer Members

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// Less than zero if x is less than y, zero if x is equal to y, or greater than zero if x is greater than y.
        /// </returns>
        public override int Compare(object x, object y)
        {
            CustomListViewItem l1 = x as CustomListViewItem;
            CustomListViewItem l2 = y as CustomListViewItem;

            // If either item is not a CustomListViewItem they are treated as equal, leaving their
            // relative order to the sort algorithm.
            if (l1 == null || l2 == null)
                return 0;

            return Compare(l1, l2);
        }

        #endregion

        /// <summary>
        /// Compares two custom list view items and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// Less than zero if x is less than y, zero if x is equal to y, or greater than zero if x is greater than y.
        /// </returns>
        public int Compare(CustomListViewItem x, CustomListViewItem y)
        {
            // Folders are kept above files only when sorting by the first column; other columns
            // use the base order alone.
            if (ColumnToSort == 0)
            {
                // A reversed sort also flips the folder/file grouping, so folders end up below
                // files in descending order.
                if (x.GetNodeType() == NodeType.Directory && y.GetNodeType() == NodeType.File)
                {
                    if (!isReversed)
                        return -1;
                    return 1;
                }
                else if (x.GetNodeType() == NodeType.File && y.GetNodeType() == NodeType.Directory)
                {
                    if (!isReversed)
                        return 1;
                    return -1;
                }
            }

            // Two folders, two files, or any other node types fall through to the base column
            // comparison and tie-breakers.
            return base.Compare(x, y);
        }
    }
}
