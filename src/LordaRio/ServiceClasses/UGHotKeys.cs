using System.Collections.Generic;
using System.Windows.Forms;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The shortcut keys of a window's menu: disabled while the window is not the active one (so
    /// another window's keys reach it), given back when it is again.
    /// </summary>
    public class UGHotKeys
    {
        private readonly Dictionary<ToolStripMenuItem, Keys> _shortcuts = new Dictionary<ToolStripMenuItem, Keys>();

        public UGHotKeys(MenuStrip menu)
        {
            Collect(menu.Items);
        }

        private void Collect(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                {
                    continue;
                }
                if (menuItem.ShortcutKeys != Keys.None)
                {
                    _shortcuts[menuItem] = menuItem.ShortcutKeys;
                }
                Collect(menuItem.DropDownItems);
            }
        }

        public void EnableHotkeys()
        {
            foreach (KeyValuePair<ToolStripMenuItem, Keys> shortcut in _shortcuts)
            {
                shortcut.Key.ShortcutKeys = shortcut.Value;
            }
        }

        public void DisableHotkeys()
        {
            foreach (ToolStripMenuItem item in _shortcuts.Keys)
            {
                item.ShortcutKeys = Keys.None;
            }
        }
    }
}
