using System;
using System.Windows.Forms;

namespace WelmeVio.RalledexDestination
{
    public static class TableLayoutPanelExtensions
    {
        /// <summary>
        /// Enables or disables the controls with the same row index
        /// </summary>

        public static void RowEnabled(this TableLayoutPanel panel, int rowIndex, bool enabled)
        {
            ProcessRowControls(panel, rowIndex, (c) => c.Enabled = enabled);
        }

        /// <summary>
        /// Hides or displays the controls with the same row index
        /// </summary>

        public static void RowVisible(this TableLayoutPanel panel, int rowIndex, bool Visible)
        {
            ProcessRowControls(panel, rowIndex, (c) => c.Visible = Visible);
        }

        /// <summary>
        /// Performs an action on each control in the row of the provided panel and index.
        /// </summary>

        private static void ProcessRowControls(TableLayoutPanel panel, int rowIndex, Action<Control> controlAction)
        {
            // RowCount bounds the check, so a row beyond it is rejected even if a control was
            // placed there; an empty panel (RowCount 0) rejects every index.
            if (rowIndex < 0 || rowIndex >= panel.RowCount) throw new ArgumentOutOfRangeException("rowIndex", rowIndex, "rowIndex must a be non-negative number smaller than panel.RowCount.");

            // Only direct children are visited; controls nested inside a child container follow
            // their parent rather than being matched by row.
            foreach (Control c in panel.Controls)
            {
                // if the control is a control for the specified row
                if (panel.GetRow(c) == rowIndex)
                { 
                    controlAction(c);
                }
            }
        }

    }



}
