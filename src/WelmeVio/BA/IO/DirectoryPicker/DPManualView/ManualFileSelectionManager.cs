/*
 * Finds the backup selections whose targets can no longer be found and lets the user remove chosen
 * ones through a modal banner form. The constructor collects missing entries from the file
 * selections and then the VSS selections, and fills the list box with them. Remove takes each
 * selected entry out of the collection that owns it and out of the list box. ShowDialog stores the
 * form's result so that the DialogResult property can report it later.
 */
using System;
using System.CodeDom.Compiler;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.IO;
using System.Collections.Generic;
using System.IO;

namespace WelmeVio.BA.IO.DirectoryPicker.DPManualView
{
    /// <summary>
    /// This popup is used to check and potentially remove any selections that
    /// no longer exist.
    /// </summary>
    [SettingContext("Popup used to check and potentially remove any selections that no longer exist",
        "JS_files_local_check.jpg")]
    public partial class ManualFileSelectionManager : UserControl
    {
        [LocalizedSetting]
        private static string STR_PrineRexSelections = "PrineRex - Selections";

        [LocalizedSetting]
        private static string STR_RemoveDeletedSelections = "Remove deleted selections";

        [LocalizedSetting]
        private static string STR_RemoveAnyUnwantedSelectionsFromTheList = "Remove any unwanted selections from the list.";

        [LocalizedSetting]
        private static string STR_AllPresent = "All selections are present";

        /// <summary>
        /// Initializes a new instance of the ManualFileSelectionManager class.
        /// </summary>
        public ManualFileSelectionManager(FileSelections selections, VssSelections vssSelections)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ManualFileSelectionManager));
            this.selections = selections;
            this.vssSelections = vssSelections;

            // File selections are gathered first and the VSS ones are appended after them, so file
            // entries appear ahead of VSS entries in the list.
            List<IBackupSelection> missingSelections = GetMissingSelections(selections);
            missingSelections.AddRange(GetMissingSelections(vssSelections));

            currentSelectionListBox.Items.AddRange(missingSelections.ToArray());

            // When nothing is missing, a plain string is shown instead. It is not an
            // IBackupSelection, so selecting it neither enables Remove nor gets removed by it.
            if (currentSelectionListBox.Items.Count == 0)
            {
                currentSelectionListBox.Items.Add(STR_AllPresent);
                deleteSelectionButton.Enabled = false;
            }
        }

        private List<IBackupSelection> GetMissingSelections(FileSelections selections)
        {
            List<IBackupSelection> missingSelections = new List<IBackupSelection>();

            // The volume list is fetched only once, when the first volume-style path appears, and
            // is reused for every later one; it stays null if no such path exists.
            List<string> volumePaths = null;
            foreach (FileSelection selection in selections.Selections)
            {
                if (selection.Path.StartsWith(@"\\?\Volume{", StringComparison.InvariantCultureIgnoreCase))
                {
                    // this is a physical drive
                    if (volumePaths == null)
                    {
                        volumePaths = new List<string>(Volume.GetVolumes());
                    }
                    // A backslash is appended to the selection path before the lookup, so a
                    // selection matches only an entry equal to its path plus a trailing backslash.
                    // List.Contains here is case-sensitive, even though the prefix test above
                    // ignores case.
                    if (!volumePaths.Contains(selection.Path + @"\"))
                    {
                        missingSelections.Add(selection);
                    }

                }
                else if(selection.IsDirectory && !Directory.Exists(selection.Path))
                {
                    // Other paths are checked by kind: a directory selection is missing when
                    // Directory.Exists is false, and a file selection when File.Exists is false.
                    missingSelections.Add(selection);
                }
                else if(!selection.IsDirectory && !File.Exists(selection.Path))
                {
                    missingSelections.Add(selection);
                }
            }

            return missingSelections;
        }

        private List<IBackupSelection> GetMissingSelections(VssSelections vssSelections)
        {
            return vssSelections.GetMissingSelections();
        }

        public DialogResult DialogResult
        {
            get { return dialogResult; }
        }
        public FileSelections Selections
        {
            get { return selections; }
        }


        public DialogResult ShowDialog()
        {
            BannerForm frm = new BannerForm(this, BannerFormType.OkCancel, ManualFileSelectionManager.STR_RemoveDeletedSelections, ManualFileSelectionManager.STR_RemoveAnyUnwantedSelectionsFromTheList);
            frm.Text = STR_PrineRexSelections;
            // The result is kept so the DialogResult property reports it after the form closes;
            // before this call it holds the enum's default value.
            dialogResult = frm.ShowDialog();
            return dialogResult;
        }


        private void addSelectionButton_Click(object sender, EventArgs e)
        {

        }

        private void deleteSelectionButton_Click(object sender, EventArgs e)
        {
            // ToList takes a snapshot first because removing entries from Items changes
            // SelectedItems while it is being walked.
            foreach (IBackupSelection selection in currentSelectionListBox.SelectedItems.OfType<IBackupSelection>().ToList())
            {
                if (selection is FileSelection)
                {
                    this.selections.RemoveSelection(selection);
                }
                else if (selection is IVssSelection)
                {
                    this.vssSelections.RemoveSelection(selection);
                }
                else
                {
                    // An entry of neither known kind is skipped and stays in the list box.
                    continue;
                }
                currentSelectionListBox.Items.Remove(selection);
            }
        }

        private void currentSelectionListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the first selected item's type is tested. This handler turns the Remove button
            // on but never turns it off.
            if (currentSelectionListBox.SelectedItems.Count > 0 &&
                currentSelectionListBox.SelectedItems[0] is IBackupSelection)
            {
                deleteSelectionButton.Enabled = true;
            }
        }
    }
}
