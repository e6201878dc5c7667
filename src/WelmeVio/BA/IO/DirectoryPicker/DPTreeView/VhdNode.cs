/*
 * Shows one virtual disk of a Hyper-V guest as a root node whose children are drive nodes, one per
 * volume subtree the traverser reports. DirPopulate builds those children once, fills in size and
 * file system for each volume it can name, and asks the controller to bring mounted selections
 * into line with the drive letter. The disk keeps no selection of its own: its checked state is
 * read from its drive children, and a selection on it is passed down to each of them.
 */
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.Traverser;
using MountToolLib.Traverser;
using WelmeVio.BA.IO.VolumePicker;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    public class VhdNode : AncestorNode
    {
        static VhdNode()
        {
            LocalizedSettings.Load(typeof(VhdNode));
        }

        [LocalizedSetting]
        static string lsNameFormat = "[VHDX_FILE] in [HYPERV_GUEST]";

        /// <summary>
        /// The placeholders are replaced by the disk file name and the guest name, so with the
        /// default format disk0.vhdx and SRV1 give "disk0.vhdx in SRV1".
        /// </summary>
        public VhdNode(DirectoryPickerController controller, VhdAllPartitionsTraverser vhd)
            : base(controller, vhd, lsNameFormat.Replace("[VHDX_FILE]", vhd.VhdFile.FileName.Name).Replace("[HYPERV_GUEST]", vhd.GuestName))
        {
        }

        public bool VhdIsDynamicDrive { get; set; }

        public override NodeType GetNodeType()
        {
            return NodeType.Root;
        }

        public override bool IsDirectory()
        {
            return true;
        }

        public override void FilePopulate()
        {
            StopTimer();
            // Files are never listed directly under the disk, only under its drives.
            fileNodes = new FileNode[] { };
        }

        public override void DirPopulate()
        {
            StopTimer();
            if (DirPopulated) return;

            DirPopulated = true;
            var DriveNodes = new List<TreeNode>();
            Nodes.Clear();

            foreach (ITreePart subTree in TreePart.GetSubTrees())
            {
                // Build the drive node
                Path driveLetterPath = subTree.GetPath();
                string driveLetter = driveLetterPath.LogicalPath;
                // The drive's logical path is wrapped as a mount point PathInfo.
                DriveNode driveNode = new DriveNode(Controller, subTree, new PathInfo(driveLetter, true), true);

                try
                {
                    // Get a nicely formatted volume identifier
                    string name = WelmeVio.IO.Volume.GetVolumeName(driveLetter);
                    // A blank volume name leaves the node without size or file system and skips
                    // the selection correction.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        // Assign volume size and file system for the drive
                        VolumeDetails volumeDetails = new VolumeDetails(name);
                        driveNode.VolumeSize = SimpleByteSizeFormatter.FormatSize(volumeDetails.totalSpace);
                        driveNode.FileSystem = volumeDetails.filesystem;

                        // Add/correct the entry in .selctions-file
                        Controller.CorrectMountedSelections(name.TrimEnd('\\'), driveLetter);
                    }
                }
                catch (Exception exception)
                {
                    // A failure is only logged; the drive node is still added below with whatever
                    // details were already set.
                    EventLog.AlternateLog("VhdNode", $"Error obtaining details about mounted volume [{this.Text}/{driveNode.Text}]: {exception.Message}");
                }

                DriveNodes.Add(driveNode);
            }

            // Add treenodes for volumes
            if (DriveNodes.Count == 0)
            {
                // With no volumes found, the traverser's dynamic-drive flag is copied onto
                // VhdIsDynamicDrive; otherwise the property keeps its current value.
                VhdAllPartitionsTraverser tp = TreePart as VhdAllPartitionsTraverser;
                if (tp != null)
                {
                    VhdIsDynamicDrive = tp.VhdIsDynamicDrive;
                }
            }
            Nodes.AddRange(DriveNodes.ToArray());

            // Check requests are accepted only from here on, after all drive nodes are in place.
            ignoreCheckRequests = false;
            RecursiveCheck();
            if (ExpandOnPopulate) Expand();
        }

        protected override int GetStateFromSelections(PathInfo pathInfo)
        {
            return 0;
        }

        protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
        {
            // A disk with no drive children reads as unchecked; otherwise it is checked only when
            // every drive is.
            if (DirectoryNodes == null || DirectoryNodes.IsEmpty())
            {
                return false;
            }

            return DirectoryNodes.All(node => node.Checked);
        }

        public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
        {
            if (DirectoryNodes == null)
            {
                return;
            }
            // pathInfo and hasChildren are not used; each DriveNode child gets the selection and
            // its check mark, and other child types are skipped.
            foreach (AncestorNode driveNode in DirectoryNodes)
            {
                DriveNode dn = driveNode as DriveNode;

                if (dn != null)
                {
                    dn.AddSelection(selected);
                    dn.Checked = selected;
                }
            }
        }
    }
}
