/*
 * A per-node table that maps each NodeImageType to an image-list index or an image key, with room
 * for one slot per enum value. When an image is applied, an index is preferred over a key. If the
 * requested type has neither, the Default type is tried instead. Slots are addressed by the enum's
 * integer value, so that value must lie below the count of enum values.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    public class NodeImages {
        // Static constructor
        static NodeImages() {
            // Worked out once for the type and shared by every instance to size both arrays.
            nodeImageTypeCount =  Enum.GetValues(typeof(NodeImageType)).Length;
        }

        public NodeImages() {
        }


        public void AddImageKey(NodeImageType imageType, string key) {
            if (this.ImageKeyArray == null) {
                // Allocated on first use; a null entry means no key was set for that type.
                this.ImageKeyArray = new string[nodeImageTypeCount];
            }
            this.ImageKeyArray[(int)imageType] = key;
        }

        public void AddImageIndex(NodeImageType imageType, int index) {
            if (this.ImageIndexArray == null) {
                // Every slot starts at -1 to mean "unset", because 0 is a valid image index.
                this.ImageIndexArray = new int[nodeImageTypeCount];
                //set all the default values of the array to -1
                for (int i = 0; i < this.ImageIndexArray.Length;i++) {
                    this.ImageIndexArray[i] = -1;
                }
            }
            this.ImageIndexArray[(int)imageType] = index;
        }

        /// <summary>
        /// Also sets the selected image to match, so selecting a node does not change its icon.
        /// Example: if Disabled is requested but only Unselected and Default are set, the method
        /// recurses once with Default. The recursion stops there because Default is never retried.
        /// </summary>
        public bool TryApplyImage(NodeImageType imageType, TreeNode node) {
            if (ImageIndexArray != null && ImageIndexArray[(int)imageType] != -1) {
                node.ImageIndex = ImageIndexArray[(int)imageType];
                node.SelectedImageIndex = node.ImageIndex;
                return true;
            }
            else if (ImageKeyArray != null && ImageKeyArray[(int)imageType] != null) {
                node.ImageKey = ImageKeyArray[(int)imageType];
                node.SelectedImageKey = node.ImageKey;
                return true;
            }
                
            if (imageType != NodeImageType.Default) {
                return this.TryApplyImage(NodeImageType.Default,node);
            }
            return false;
        }

        private static int nodeImageTypeCount;
        private string[] ImageKeyArray;
        private int[] ImageIndexArray;
    }
}
