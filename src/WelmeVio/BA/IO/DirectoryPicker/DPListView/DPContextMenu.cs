using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using WelmeVio.Globalization;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Core;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.IO.DirectoryPicker.DPListView
{
    /// <summary>
    /// A winforms context menu for use on the DPListView.
    /// </summary>
    public partial class DPContextMenu : ContextMenu
    {
        static DPContextMenu()
        {
            // Localized strings are loaded once per type, before any instance is created.
            LocalizedSettings.Load(typeof(DPContextMenu));
        }

        /// <summary>
        /// Initializes a new instance of the DPContextMenu class.
        /// </summary>
        public DPContextMenu()
        {
            InitializeComponent();

            // Add menu items.
            this.MenuItems.Add("Exclude");
        }

        /// <summary>
        /// Initializes a new instance of the DPContextMenu class and adds it to the given container.
        /// </summary>
        /// <param name="container">The container to add the controls to.</param>
        public DPContextMenu(IContainer container)
        {
            // Required Windows.Forms Class Composition Designer support
            container.Add(this);
            //
            // InitializeComponent() requires the components member to have been initialized.
            // We do this after the container is added, to emulate how the Form designer adds
            // new controls.
            //
            InitializeComponent();
        }
    }
}
