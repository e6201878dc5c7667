using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// Sorts list view rows by the text of one column: as numbers when both values are numbers,
	/// as dates when both are dates, else alphabetically, ignoring case. Rows equal in that
	/// column are ordered by the tie-breaker columns in turn. Reversed sorts descending.
	/// </summary>
	public class ListViewItemComparer : IComparer
	{
		private int columnToSort;
		protected bool isReversed;
		private int[] tieBreakerColumns;

		public ListViewItemComparer()
			: this(0)
		{
		}

		public ListViewItemComparer(int column)
			: this(column, false)
		{
		}

		public ListViewItemComparer(int column, bool reverse, params int[] tieBreakerColumns)
		{
			this.columnToSort = column;
			this.isReversed = reverse;
			this.tieBreakerColumns = tieBreakerColumns ?? new int[0];
		}

		public int ColumnToSort
		{
			get { return columnToSort; }
			set { columnToSort = value; }
		}

		public bool IsReversed
		{
			get { return isReversed; }
			set { isReversed = value; }
		}

		/// <summary>
		/// Makes the list sort with a new comparer, and sort again on a column header click:
		/// by that column, or the other way round when it is the column sorted already.
		/// </summary>
		public static void SetComparerForList(ListView list, int column, bool reverse, int[] tieBreakerColumns)
		{
			list.ListViewItemSorter = new ListViewItemComparer(column, reverse, tieBreakerColumns);
			list.ColumnClick += delegate(object sender, ColumnClickEventArgs e)
			{
				ListViewItemComparer comparer = list.ListViewItemSorter as ListViewItemComparer;
				if (comparer == null)
					return;
				if (comparer.ColumnToSort == e.Column)
				{
					comparer.IsReversed = !comparer.IsReversed;
				}
				else
				{
					comparer.ColumnToSort = e.Column;
					comparer.IsReversed = false;
				}
				list.Sort();
			};
		}

		public virtual int Compare(object x, object y)
		{
			ListViewItem itemX = x as ListViewItem;
			ListViewItem itemY = y as ListViewItem;
			if (itemX == null || itemY == null)
				return 0;

			int result = CompareColumn(itemX, itemY, columnToSort);
			for (int i = 0; result == 0 && i < tieBreakerColumns.Length; i++)
				result = CompareColumn(itemX, itemY, tieBreakerColumns[i]);
			return isReversed ? -result : result;
		}

		private static int CompareColumn(ListViewItem x, ListViewItem y, int column)
		{
			string textX = column < x.SubItems.Count ? x.SubItems[column].Text : string.Empty;
			string textY = column < y.SubItems.Count ? y.SubItems[column].Text : string.Empty;

			decimal numberX, numberY;
			if (decimal.TryParse(textX, NumberStyles.Any, CultureInfo.CurrentCulture, out numberX)
				&& decimal.TryParse(textY, NumberStyles.Any, CultureInfo.CurrentCulture, out numberY))
				return numberX.CompareTo(numberY);

			DateTime dateX, dateY;
			if (DateTime.TryParse(textX, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateX)
				&& DateTime.TryParse(textY, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateY))
				return dateX.CompareTo(dateY);

			return string.Compare(textX, textY, true, CultureInfo.CurrentCulture);
		}
	}
}
