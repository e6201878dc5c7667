/*
 * Shows one Hyper-V writer component as a list row: its name from the first line of the caption,
 * and the distinct volumes its files live on. Update checks whether the volume selection covers
 * every file and caches the answer in a nullable flag. AllVolumesSelected fills that cache on
 * first read, and the property's setter recolours the row. ShowDialog opens a per-file breakdown
 * using the same selection.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;

using static WelmeVio.VSSInterop.WriterMetadata;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.IO.VolumePicker
{
	/// <summary>
	/// Represents a HyperV item in a list view control.
	/// </summary>
    [Serializable]
    public partial class HyperVListViewItem : ListViewItem
	{
		#region Attributes
		WelmeVio.VSSInterop.WriterMetadata.Component component;
		WelmeVio.Traverser.BackupSelections.IPathContainer selectedVolumes;
		string[] volumesRequired;
		/// <summary>
		/// Null until Update runs; true only when every file path of the component is included in
		/// the selection.
		/// </summary>
		bool? allVolumesSelected;
		#endregion

		#region Properties
		public string[] VolumesRequired
		{
			get { return volumesRequired; }
		}

		/// <summary>
		/// Gets a value indicating whether [all volumes selected].
		/// </summary>
		/// <value><c>true</c> if [all volumes selected]; otherwise, <c>false</c>.</value>
		public bool AllVolumesSelected
		{
			get
			{
				// On the first read this runs Update against the stored selection, and throws if
				// no selection was ever supplied.
				if (!allVolumesSelected.HasValue)
				{
					if (selectedVolumes != null)
					{
						this.Update(selectedVolumes);
					}
					else
					{
						throw new ApplicationException("selectedVolumes is null in HyperVListViewItem");
					}
				}

				if (allVolumesSelected ?? false)
				{
					return true;
				}

				return false;

			}
			private set
			{
				this.allVolumesSelected = value;
				// Colours the row green when covered and brown otherwise, so the cached flag and
				// the visible colour stay in step.
				this.ForeColor = (value) ? System.Drawing.Color.ForestGreen : System.Drawing.Color.Brown;
			}
		}
		#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HyperVListViewItem"/> class.
        /// </summary>
        /// <param name="component">The component.</param>
        public HyperVListViewItem(WelmeVio.VSSInterop.WriterMetadata.Component component, WelmeVio.Traverser.BackupSelections.IPathContainer selectedVolumes)
        {
            InitializeComponent();
            this.selectedVolumes = selectedVolumes;

            this.Text = GetNameFromCaption(component.Caption);

            this.component = component;
            // The volume list and its space-joined text become the second column.
            volumesRequired = GetDrivesForThisComponent(component);
            this.SubItems.Add(CombineVolumeRequiredStrings(volumesRequired));
        }

        /// <summary>
        /// Updates the item against the specified selected volumes.
        /// </summary>
        /// <param name="selectedVolumes">The selected volumes.</param>
        /// <returns></returns>
		public bool Update(WelmeVio.Traverser.BackupSelections.IPathContainer selectedVolumes)
		{
            this.selectedVolumes = selectedVolumes;
			// Stops at the first file whose path is not included; a component with no files counts
			// as fully covered.
			foreach (WelmeVio.VSSInterop.WriterMetadata.FileDesc fd in component.AllFiles)
            {
				if (!this.selectedVolumes.Includes(Path.FromString(fd.Path)))
                {
                    this.AllVolumesSelected = false;
                    return false;
                }
            }
            
            this.AllVolumesSelected = true;
        	return true;
		}

		public void ShowDialog()
		{
			using (HyperVItemDetailsControl ctrl = new HyperVItemDetailsControl(this.component.AllFiles, this.selectedVolumes, GetNameFromCaption(component.Caption)))
			{
				ctrl.ShowDialog();
			}
		}

		private string GetNameFromCaption(string caption)
		{
			// Keeps the text before the first newline: a caption of VM1, a newline, then State
			// gives VM1. With no newline the whole caption is returned.
			return caption.Substring(0, (caption.IndexOf('\n') > -1) ? caption.IndexOf('\n') : caption.Length);
		}

		private string CombineVolumeRequiredStrings(string[] volumesRequired)
		{
			System.Text.StringBuilder sb = new StringBuilder();
			foreach (string vol in volumesRequired)
				sb.Append(vol + " ");

			string joined = sb.ToString();
			// Each volume is followed by a space, so the trailing one is removed: C: and D: give
			// "C: D:".
			joined = joined.TrimEnd(' ');
			return joined;
		}

		private string[] GetDrivesForThisComponent(WelmeVio.VSSInterop.WriterMetadata.Component component)
		{
			ArrayList drives = new ArrayList();

			foreach (WelmeVio.VSSInterop.WriterMetadata.FileDesc fd in component.AllFiles)
			{
				// Volumes are upper-cased before the duplicate check, so c: and C: count once;
				// order follows first appearance among the files.
				if (!drives.Contains(fd.Volume.ToUpper()))
					drives.Add(fd.Volume.ToUpper());
			}

			return (string[])drives.ToArray(typeof(string));
		}
	}
}
