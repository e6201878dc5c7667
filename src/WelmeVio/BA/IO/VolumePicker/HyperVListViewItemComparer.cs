/*
 * Puts rows whose components lack full volume coverage before fully covered ones, sorting each
 * group by the items' ToString text; items that are not HyperVListViewItem compare equal.
 */
using System;

namespace WelmeVio.BA.IO.VolumePicker
{
    public class HyperVListViewItemComparer : System.Collections.IComparer
    {
        public int Compare(Object x, Object y)
        {
            HyperVListViewItem objX = x as HyperVListViewItem;
            HyperVListViewItem objY = y as HyperVListViewItem;
            if (objX == null || objY == null) return 0;

            // Reading AllVolumesSelected may run Update on first access.
            if (objX.AllVolumesSelected)
            {
                if (objY.AllVolumesSelected)
                    return string.Compare(objX.ToString(), objY.ToString());
                else
                    return 1;
            }

            if (objY.AllVolumesSelected)
                return -1;

            return string.Compare(objX.ToString(), objY.ToString());
        }
    }
}
