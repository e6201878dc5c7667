/*
 * A tree leaf for one Exchange mailbox under an ExchangeServerNode, mapping its checkbox and image
 * onto the controller's mailbox selections. Every lookup goes through the parent node's Name,
 * which ExchangeServerNode sets to its server name. Checking pushes the wrapped leaf into the
 * mailbox selections, and unchecking removes it only when a selection for that server already
 * exists.
 */
using WelmeVio.Logging;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    public class ExchangeMailboxNode : FileNode {
        private WelmeVio.Traverser.ITreeLeaf leaf;

        public ExchangeMailboxNode(WelmeVio.Traverser.ITreeLeaf leaf, ExchangeServerNode parent): base(parent.Controller, leaf, parent) {
            this.leaf = leaf;
            // A mailbox has no children, so it registers only the unselected and fully selected
            // images, with no partial state.
            this.Images.AddImageIndex(NodeImageType.Unselected, 34);
            this.Images.AddImageIndex(NodeImageType.FullySelected, 35);

            // Starts on the unselected image until the state is worked out from the selections.
            this.ImageIndex = 34;

        }

        public MailboxRestoreInfo MailboxRestoreInfo {
            get {
                MailboxTreeLeaf mailboxTreeLeaf = leaf as MailboxTreeLeaf;
                return mailboxTreeLeaf.MailboxRestoreInfo;
            }
        }

        /// <summary>
        /// The leaf is used through IHandleSelectionsBase, and only the selected flag matters here.
        /// If no selection exists yet for the parent server, unchecking does nothing, because there
        /// is nothing to remove.
        /// </summary>
        public override void AddSelection(PathInfo pathInfo,bool selected, bool hasChildren) {
            IHandleSelectionsBase mailboxTreeLeaf = leaf as IHandleSelectionsBase;
            ExchangeMailboxSelection mailboxSelection;

            if (Controller.Selections.MailboxSelections.TryGetExchangeMailboxSelectionByServerName(this.Parent.Name,out mailboxSelection)) {
                if (selected) {
                    mailboxTreeLeaf.AddMeToSelections(Controller.Selections.MailboxSelections);
                }
                else {
                    mailboxTreeLeaf.RemoveMeFromSelection(Controller.Selections.MailboxSelections);
                }
            }
            else {
                if (selected) {
                    mailboxTreeLeaf.AddMeToSelections(Controller.Selections.MailboxSelections);
                }
            }
        }

        /// <summary>
        /// Uses the same codes as ExchangeServerNode: 2 when this mailbox's name is included in its
        /// server's selection, otherwise 0, including when the server has no selection at all. It
        /// never returns 1.
        /// </summary>
        protected override int GetStateFromSelections(PathInfo pathInfo) {
            ExchangeMailboxSelection selections = Controller.Selections.MailboxSelections.GetExchangeMailboxSelectionByServername(this.Parent.Name);
            if (selections == null)
                return 0;
            if (selections.IsIncluded(this.Name))
                    return 2;
            else
                return 0;
        }

        /// <summary>
        /// Gives true in exactly the cases where GetStateFromSelections gives 2.
        /// </summary>
        protected override bool GetCheckedStateFromSelections(PathInfo pathinfo) {
            ExchangeMailboxSelection selections = Controller.Selections.MailboxSelections.GetExchangeMailboxSelectionByServername(this.Parent.Name);
            if (selections == null)
                return false;
            if (selections.IsIncluded(this.Name))
                return true;
            else
                return false;
        }

    }
}
