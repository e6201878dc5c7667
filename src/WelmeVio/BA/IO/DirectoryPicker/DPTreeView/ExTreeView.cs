/*
 * A TreeView that swallows left double-clicks landing on a node's state image, so they never reach
 * the base control. It can also veto every checkbox change through CheckBoxEdit, which
 * DirectoryPicker turns off while it handles its own select-all row.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    public class ExTreeView : TreeView {

        /// <summary>
        /// Win32 message for a left-button double-click.
        /// </summary>
        private const int WM_LBUTTONDBLCLK = 0x0203;

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_LBUTTONDBLCLK) {
                TreeViewHitTestInfo ht = HitTest(PointToClient(Cursor.Position));
                if (ht.Location == TreeViewHitTestLocations.StateImage) {
                    // The message is marked handled and returned early, so the base TreeView never
                    // processes a double-click on the checkbox area.
                    m.Result = IntPtr.Zero;
                    return;
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e) {
            base.OnBeforeCheck(e);
            // Keeps any cancel a handler already set, and also cancels whenever CheckBoxEdit is
            // false.
            e.Cancel = e.Cancel || !this.CheckBoxEdit;
        }

        [DefaultValue(true)] public bool CheckBoxEdit { get; set; } = true;
    }

}
