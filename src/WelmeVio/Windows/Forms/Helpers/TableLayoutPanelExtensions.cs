/*
 * Extension methods that enable or disable, or show or hide, the controls in one row of a
 * TableLayoutPanel. Both pass a setter lambda to one shared routine that checks the index and
 * applies the lambda to each child in that row.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Helpers
{
	public static class TableLayoutPanelExtensions
	{
		public static void RowEnabled(this TableLayoutPanel panel, int rowIndex, bool enabled)
		{
			ProcessRowControls(panel, rowIndex, c => { c.Enabled = enabled; }
			);
		}

		public static void RowVisible(this TableLayoutPanel panel, int rowIndex, bool Visible)
		{
			ProcessRowControls(panel, rowIndex, c => { c.Visible = Visible; }
			);
		}

		private static void ProcessRowControls(TableLayoutPanel panel, int rowIndex, Action<Control> controlAction)
		{
			// Valid rows are 0 to RowCount-1; with RowCount 2, index 2 throws before any control
			// changes.
			if (rowIndex < 0 || rowIndex >= panel.RowCount)
			{
				throw new ArgumentOutOfRangeException(
					"rowIndex",
					rowIndex,
					"rowIndex must a be non-negative number smaller than panel.RowCount.");
			}

			foreach (Control ctl in panel.Controls)
			{
				if (panel.GetRow(ctl) == rowIndex)
				{
					controlAction(ctl);
				}
			}
		}
	}
}
