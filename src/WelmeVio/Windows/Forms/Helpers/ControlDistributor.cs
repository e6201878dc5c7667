using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Helpers
{
	public static class ControlDistributor
	{
		/// <summary>
		/// Widens or narrows a details list's columns, each in proportion to its width, so together
		/// they fill the list's client width.
		/// </summary>
		public static void HorizontalDistributeListView(ListView listView)
		{
			int total = 0;
			foreach (ColumnHeader column in listView.Columns)
			{
				total += column.Width;
			}
			if (total <= 0 || listView.ClientSize.Width <= 0)
			{
				return;
			}

			int available = listView.ClientSize.Width;
			int given = 0;
			for (int i = 0; i < listView.Columns.Count; i++)
			{
				ColumnHeader column = listView.Columns[i];
				int width = i == listView.Columns.Count - 1 ? available - given : column.Width * available / total;
				given += width;
				column.Width = width;
			}
		}
	}
}
