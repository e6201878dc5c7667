/*
 * A tree node for one Exchange server whose children are mailbox nodes. It keeps the server's
 * restore info and ServerInfo. It also lazily finds, or creates and registers, the
 * ExchangeMailboxSelection for this server in the controller's mailbox selections. Checking the
 * node sets that selection to all mailboxes from the restore info, and unchecking sets it to "only
 * selected" with an empty list. The displayed state is derived from the selection: 2 for all
 * mailboxes, 1 for some, 0 for none.
 */
using WelmeVio.Functional;
using WelmeVio.Logging;
using System;
using System.Collections;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.IO.ExchangePicker;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    public class ExchangeServerNode : AncestorNode {

        private ServerInfo serverInfo;
        /// <summary>
        /// Null until the Selection property is first read, and never reset afterwards, so later
        /// reads return the same object.
        /// </summary>
        private ExchangeMailboxSelection selection = null;
        private MailboxServerRestoreInfo mailboxServerRestoreInfo;

        public ExchangeServerNode(DirectoryPickerController controller, MailboxServerRestoreInfo server, ServerInfo serverInfo)
            : base( controller, server, server.Server.Name) {
            this.mailboxServerRestoreInfo = server;
            this.serverInfo = serverInfo;
                
            // Child ExchangeMailboxNodes look up their selection by Parent.Name, so this must be
            // the server's name.
            this.Name = server.Server.Name;

            // Default shares the unselected image, so a state with no registered image falls back
            // to it through NodeImages.TryApplyImage.
            this.Images.AddImageIndex(NodeImageType.Unselected, 30);
            this.Images.AddImageIndex(NodeImageType.PartiallySelectedUnchecked, 31);
            this.Images.AddImageIndex(NodeImageType.PartiallySelectedChecked, 32);
            this.Images.AddImageIndex(NodeImageType.FullySelected, 33);
            this.Images.AddImageIndex(NodeImageType.Default, 30);

        }

        public MailboxServerRestoreInfo MailboxServerRestoreInfo {
            get {
                return this.mailboxServerRestoreInfo;
            }
            set {
                this.mailboxServerRestoreInfo = value;
            }
        }
        

        public ServerInfo ServerInfo {
            get {
                return this.serverInfo;
            }
        }

        /// <summary>
        /// Reading this property has a side effect. If the controller holds no selection for
        /// serverInfo.Name, a new one is built with a fresh ExchangeServer and LogonUPD(true) and
        /// added to the controller's mailbox selections.
        /// </summary>
        private ExchangeMailboxSelection Selection {
            get {
                if (this.selection == null) {
                    Controller.Selections.MailboxSelections.TryGetExchangeMailboxSelectionByServerName(this.serverInfo.Name, out this.selection);
                }
                if (this.selection == null) {
                    ExchangeServer exchange_server = new ExchangeServer(this.serverInfo, new LogonUPD(true));
                    this.selection = new ExchangeMailboxSelection(exchange_server);
                    Controller.Selections.MailboxSelections.AddSelection(this.selection);
                }
                return this.selection;
            }
        }

        private Maybe<ExchangeMailboxSelections> ExchangeMailboxSelections => ParentTreeView == null ? Maybe<ExchangeMailboxSelections>.Nothing : new Maybe<ExchangeMailboxSelections>(Controller.Selections.MailboxSelections);

        public DateTime GetMaxDate() {
            return this.mailboxServerRestoreInfo.GetMaxMailboxDate();
        }

        public DateTime GetMinDate() {
            return this.mailboxServerRestoreInfo.GetMinMailboxDate();
        }

        /// <summary>
        /// Both branches go through Selection, so toggling the checkbox creates a server selection
        /// if none exists. Unchecking replaces the mailbox list with an empty ArrayList, which
        /// clears any single mailboxes chosen earlier. pathInfo and hasChildren are not used.
        /// </summary>
        public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren) {
            if (selected) {
                this.Selection.SelectionType = ExchangeMailboxSelection.MailboxSelectionType.AllMailboxes;
                if (mailboxServerRestoreInfo != null) {
                    this.Selection.SetMailboxSelection(this.mailboxServerRestoreInfo.GetOverallMailboxes());
                }
            }
            else {
                this.Selection.SelectionType = ExchangeMailboxSelection.MailboxSelectionType.OnlySelectedMailboxes;
                Selection.SetMailboxSelection(new ArrayList() );
            }
        }

        public override NodeType GetNodeType() {
            return NodeType.ExchangeServer;
        }

        /// <summary>
        /// Unlike the Selection property, this uses the Try lookup, so reading the check state
        /// never creates a selection. Any selection type other than OnlySelectedMailboxes counts as
        /// checked.
        /// </summary>
        protected override bool GetCheckedStateFromSelections(PathInfo pathinfo) {
            ExchangeMailboxSelection selections;
            if (Controller.Selections.MailboxSelections.TryGetExchangeMailboxSelectionByServerName(this.serverInfo.Name, out selections)) {
                if (selections.SelectionType != ExchangeMailboxSelection.MailboxSelectionType.OnlySelectedMailboxes) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reading Selection first makes sure the selection field is set before the field is used
        /// directly in the next test. Example: OnlySelectedMailboxes with three mailboxes chosen
        /// gives 1, and the same type with an empty list gives 0.
        /// </summary>
        protected override int GetStateFromSelections(PathInfo pathInfo) {
            if (this.Selection.SelectionType == BackupSelections.ExchangeMailboxSelection.MailboxSelectionType.AllMailboxes) {
                return 2;
            }
            else if (this.selection.SelectedMailboxes.Count > 0) {
                return 1;
            }
            return 0;
        }
    }
}
