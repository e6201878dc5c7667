/*
 * An expandable settings section that ties one checkbox to the UseHardLinks flag of a
 * directory-based scheme. LoadMe copies the flag into the box and SaveMe writes it back, each
 * before calling the base method. Toggling the box marks the section as changed.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Fixed.Rsync;
using WelmeVio.BA.Help;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public sealed partial class SingleInstanceStoreControl : ExpandableSettingControl, WelmeVio.Windows.Forms.Components.ISaveLoadableEndPoint
    {
        private IDirectoryBasedScheme setting;

        public SingleInstanceStoreControl(IDirectoryBasedScheme setting)
        {
            InitializeComponent();

            Globalization.LocalizedSettings.LocalizeControl(this, typeof(SingleInstanceStoreControl));

            this.setting = setting;
            this.HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removable);
            // Rsync schemes replace the removable-destination help with the rsync options page.
            if (setting is IRsyncScheme)
            {
                this.HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.rsyncOptions);
            }
        }

        public override void LoadMe()
        {
            // Assigning Checked raises CheckedChanged only if the value differs from the
            // designer's checked default, and that sets HasChanged.
            this.chkSingleInstanceStore.Checked = setting.UseHardLinks;
            base.LoadMe();
        }

        public override void SaveMe()
        {
            this.setting.UseHardLinks = this.chkSingleInstanceStore.Checked;
            base.SaveMe();
        }

        private void chkSingleInstanceStore_CheckedChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }
    }
}
