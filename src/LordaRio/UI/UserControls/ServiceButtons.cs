namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;

    /// <summary>
    /// The tool bar under the main window's menu: buttons for the menu's most used commands, those
    /// of the browsed database on the left and those of the destination from where the splitter
    /// between the two workspaces stands (SplitterMoving gives its distance). A button stands for
    /// the menu item of its name: clicking it clicks the item, and it is enabled and shown as the
    /// item is.
    /// </summary>
    public class ServiceButtons : UGContainer
    {
        private static readonly string[] MainItems = { "mOpenFile", "mSearchEDBs", "mSaveFile", "mCancelOperation" };
        private static readonly string[] DestinationItems = { "mAttachToEs", "mAttachToO365", "DisconnectAll" };

        private readonly ToolStrip _mainButtons;
        private readonly ToolStrip _destinationButtons;
        private bool _bound;

        public ServiceButtons()
        {
            _mainButtons = CreateStrip("MainButtons");
            _destinationButtons = CreateStrip("DestinationButtons");
            Controls.Add(_mainButtons);
            Controls.Add(_destinationButtons);
            ControlFiller();
            // Tool strips keep their own font: the buttons take the panel's (the product's size).
            _mainButtons.Font = Font;
            _destinationButtons.Font = Font;
        }

        private static ToolStrip CreateStrip(string name)
        {
            return new ToolStrip
            {
                Name = name,
                Dock = DockStyle.None,
                GripStyle = ToolStripGripStyle.Hidden,
                AutoSize = true,
                BackColor = Colors.ToolbarBackColor,
                Location = new System.Drawing.Point(0, 0)
            };
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SplitterMoving:
                        int distance = (int)obj;
                        _destinationButtons.Left = Math.Max(distance + Padding.Left, _mainButtons.Right);
                        FitDestinationButtons();
                        break;
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[ServiceButtons]Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The destination's buttons end at the panel's right edge; those that don't fit go to the
        /// strip's overflow menu.
        /// </summary>
        private void FitDestinationButtons()
        {
            _destinationButtons.Width = Math.Max(0, ClientSize.Width - _destinationButtons.Left);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FitDestinationButtons();
        }

        /// <summary>
        /// Once on the form, the buttons take the menu's items.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Form form = FindForm();
            if (form != null && !_bound)
            {
                form.Load += (sender, args) => BindMenuItems(form);
            }
        }

        private void BindMenuItems(Form form)
        {
            if (_bound)
            {
                return;
            }
            _bound = true;

            Dictionary<string, ToolStripMenuItem> items = new Dictionary<string, ToolStripMenuItem>();
            foreach (Control control in form.Controls)
            {
                MenuStrip menu = control as MenuStrip;
                if (menu != null)
                {
                    CollectItems(menu.Items, items);
                }
            }

            AddButtons(_mainButtons, MainItems, items);
            AddButtons(_destinationButtons, DestinationItems, items);
            _destinationButtons.Height = _destinationButtons.PreferredSize.Height;
            _destinationButtons.AutoSize = false;
            FitDestinationButtons();
        }

        private static void CollectItems(ToolStripItemCollection collection, Dictionary<string, ToolStripMenuItem> items)
        {
            foreach (ToolStripItem item in collection)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                {
                    items[menuItem.Name] = menuItem;
                    CollectItems(menuItem.DropDownItems, items);
                }
            }
        }

        private static void AddButtons(ToolStrip strip, IEnumerable<string> names, Dictionary<string, ToolStripMenuItem> items)
        {
            foreach (string name in names)
            {
                ToolStripMenuItem item;
                if (!items.TryGetValue(name, out item))
                {
                    continue;
                }

                ToolStripButton button = new ToolStripButton(item.Text.Replace("&", string.Empty))
                {
                    Name = "b" + name,
                    DisplayStyle = ToolStripItemDisplayStyle.Text,
                    Enabled = item.Enabled,
                    Available = item.Available
                };
                button.Click += (sender, e) => item.PerformClick();
                item.EnabledChanged += (sender, e) => button.Enabled = item.Enabled;
                item.AvailableChanged += (sender, e) => button.Available = item.Available;
                item.TextChanged += (sender, e) => button.Text = item.Text.Replace("&", string.Empty);
                strip.Items.Add(button);
            }
        }
    }
}
