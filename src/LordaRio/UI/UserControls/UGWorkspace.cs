namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;

    /// <summary>
    /// A workspace of the main window (the browsed database, the destination mailbox or a search
    /// tab): the folder tree beside the item list, and the selected item's preview. The tree takes
    /// the nodes the controller's NodeGot handlers hand to this workspace (their target is its
    /// ControlOwned name). In the destination, a live mailbox, selecting a folder lists its
    /// subfolders and items and selecting an item previews it, through the controller's EsWrapper.
    /// While the workspace has nothing to show, InfoPanel covers it.
    /// </summary>
    public class UGWorkspace : UGContainer
    {
        private readonly SplitContainer _previewSplitter;
        private readonly SplitContainer _treeSplitter;
        private readonly UGTreeControl _treeControl;
        private readonly UGListControl _listControl;
        private readonly TabControl _previewTab;
        private readonly Panel _infoPanel;
        private readonly Label _infoLabel;
        private readonly HashSet<TreeNode> _loadedNodes = new HashSet<TreeNode>();
        private readonly Dictionary<ulong, ConnectInfo> _connections = new Dictionary<ulong, ConnectInfo>();

        public UGWorkspace()
        {
            _treeControl = new UGTreeControl { Dock = DockStyle.Fill, Name = "TreeControl" };
            _listControl = new UGListControl { Dock = DockStyle.Fill, Name = "ListControl" };
            _previewTab = new TabControl { Dock = DockStyle.Fill, Name = "PreviewTab" };

            _treeSplitter = new SplitContainer { Dock = DockStyle.Fill, Name = "TreeSplitter" };
            _treeSplitter.Panel1.Controls.Add(_treeControl);
            _treeSplitter.Panel2.Controls.Add(_listControl);

            _previewSplitter = new SplitContainer { Dock = DockStyle.Fill, Name = "PreviewSplitter", Orientation = Orientation.Horizontal };
            _previewSplitter.Panel1.Controls.Add(_treeSplitter);
            _previewSplitter.Panel2.Controls.Add(_previewTab);

            _infoLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Name = "InfoLabel" };
            _infoPanel = new Panel { Dock = DockStyle.Fill, Name = "InfoPanel", BackColor = Colors.FormBackColor };
            _infoPanel.Controls.Add(_infoLabel);

            Controls.Add(_infoPanel);
            Controls.Add(_previewSplitter);
            _previewSplitter.BringToFront();

            _treeControl.NodeTree.AfterSelect += NodeTreeOnAfterSelect;
            _listControl.ItemList.SelectedIndexChanged += ItemListOnSelectedIndexChanged;

            TotalItemsCount = -1;
            ControlFiller();

            string info;
            if (!CommonUtils.IsDesignMode && ProductManager.ReadResource("App/Strings/UGWorkspace/Info", out info))
            {
                _infoLabel.Text = info;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UGTreeControl TreeControl
        {
            get { return _treeControl; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UGListControl ListControl
        {
            get { return _listControl; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TabControl PreviewTab
        {
            get { return _previewTab; }
        }

        /// <summary>
        /// Covers the workspace while it has nothing to show (App/Strings/UGWorkspace/Info says
        /// how to fill it).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Panel InfoPanel
        {
            get { return _infoPanel; }
        }

        /// <summary>
        /// Splits the folders and items (Panel1) from the preview (Panel2).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SplitContainer PreviewSplitter
        {
            get { return _previewSplitter; }
        }

        /// <summary>
        /// Splits the folder tree (Panel1) from the item list (Panel2).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SplitContainer TreeSplitter
        {
            get { return _treeSplitter; }
        }

        /// <summary>
        /// The search this workspace's page shows (null for a browse page).
        /// </summary>
        public FindQuery SearchQuery { get; set; }

        /// <summary>
        /// How many items the selected folder holds; -1 until a folder is listed.
        /// </summary>
        public int TotalItemsCount { get; set; }

        /// <summary>
        /// How many of them the list shows.
        /// </summary>
        public int ViewedItemsCount { get; set; }

        /// <summary>
        /// SetPublisher also makes the tree take the nodes the controller's handlers hand to this
        /// workspace. OnConnected names a connection's mailbox; ClearCtrl aimed at this workspace
        /// (its control name) takes the disconnected ones out of it. SelectNode selects a
        /// connected mailbox in the destination's tree.
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SetPublisher:
                        if (mPublisher == null)
                        {
                            base.Notification(command, obj, toElement);
                            mPublisher.ServerNodeGot += ServerNodeGot;
                            mPublisher.MailboxNodeGot += MailboxNodeGot;
                            mPublisher.NodesGot += NodesGot;
                        }
                        break;
                    case UGCommand.OnConnected:
                        ConnectInfo info = (ConnectInfo)obj;
                        if (ControlOwned == ControlOwned.Destination && info.MainSourceNode != null)
                        {
                            _connections[info.MainSourceNode.Id] = info;
                        }
                        break;
                    case UGCommand.ClearCtrl:
                        if ((string)obj == ContainerName)
                        {
                            InvokeIfRequired(RemoveDisconnectedMailboxes);
                        }
                        break;
                    case UGCommand.SelectNode:
                        if (ControlOwned == ControlOwned.Destination)
                        {
                            BaseId id = (BaseId)obj;
                            InvokeIfRequired(() => _treeControl.SelectMailbox(id));
                        }
                        break;
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// GetTreeRootIdList, aimed at this workspace: the ids of the mailboxes in its tree.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            if (toElement != ControlOwned.ToString())
            {
                return null;
            }

            switch (command)
            {
                case UGCommand.GetTreeRootIdList:
                    {
                        List<ulong> ids = new List<ulong>();
                        InvokeIfRequired(() =>
                        {
                            foreach (TreeNode mailbox in _treeControl.MailboxNodes)
                            {
                                NodeInfo info = (NodeInfo)mailbox.Tag;
                                if (info.Description.obj_id != null)
                                {
                                    ids.Add(info.Description.obj_id.Id);
                                }
                            }
                        });
                        return ids;
                    }
                default:
                    return base.Query(command, obj, toElement);
            }
        }

        /// <summary>
        /// Takes out of the tree the mailboxes whose connection (as OnConnected named it) the
        /// controller no longer holds, with a server left with none; with the selected folder's
        /// mailbox gone, the list and the preview are emptied too.
        /// </summary>
        private void RemoveDisconnectedMailboxes()
        {
            TreeNode selected = _treeControl.NodeTree.SelectedNode;
            foreach (TreeNode mailbox in _treeControl.MailboxNodes)
            {
                ulong id = ((NodeInfo)mailbox.Tag).Description.base_id.Id;
                ConnectInfo info;
                if (_connections.TryGetValue(id, out info) && mPublisher.IsServerConnected(info))
                {
                    continue;
                }

                _connections.Remove(id);
                _treeControl.RemoveMailbox(((NodeInfo)mailbox.Tag).Description.base_id);
            }

            _loadedNodes.RemoveWhere(node => node.TreeView == null);
            if (selected != null && selected.TreeView == null)
            {
                _listControl.ShowItems(new List<ItemInfo>());
                _previewTab.TabPages.Clear();
                TotalItemsCount = -1;
                ViewedItemsCount = 0;
            }
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGWorkspace]{0}", text));
        }

        private void InvokeIfRequired(EmptyDel work)
        {
            if (InvokeRequired)
            {
                Invoke(work);
            }
            else
            {
                work();
            }
        }

        private void ServerNodeGot(NodeInfo node, string toElement)
        {
            if (toElement == ControlOwned.ToString())
            {
                InvokeIfRequired(() => _treeControl.AddServerNode(node));
            }
        }

        private void MailboxNodeGot(NodeInfo node, string toElement)
        {
            if (toElement == ControlOwned.ToString())
            {
                InvokeIfRequired(() => _treeControl.AddMailboxNode(node));
            }
        }

        private void NodesGot(List<NodeInfo> nodes, string toElement)
        {
            if (toElement == ControlOwned.ToString())
            {
                InvokeIfRequired(() => _treeControl.AddNodes(nodes));
            }
        }

        /// <summary>
        /// A mailbox or folder of the live mailbox: its subfolders are fetched the first time it is
        /// selected, and its items listed each time.
        /// </summary>
        private void NodeTreeOnAfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                NodeInfo info = e.Node == null ? null : e.Node.Tag as NodeInfo;
                if (ControlOwned != ControlOwned.Destination || mPublisher == null || mPublisher.EsWrapper == null
                    || info == null || info.Description.obj_id == null || info.Type == NodeType.Server)
                {
                    return;
                }

                Cursor = Cursors.WaitCursor;
                if (_loadedNodes.Add(e.Node) && e.Node.Nodes.Count == 0)
                {
                    List<NodeInfo> subLayer = mPublisher.EsWrapper.GetSubLayer(info.Description.obj_id);
                    if (subLayer != null)
                    {
                        _treeControl.AddNodes(subLayer);
                    }
                }

                List<ItemInfo> items = mPublisher.EsWrapper.GetItems(info.Description.obj_id) ?? new List<ItemInfo>();
                _listControl.ShowItems(items);
                _previewTab.TabPages.Clear();
                TotalItemsCount = mPublisher.EsWrapper.GetItemsCnt(info.Description.obj_id);
                ViewedItemsCount = items.Count;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "NodeTreeOnAfterSelect Error: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The selected item's views, a tab each (CreateView), named by their captions' resource
        /// macros (e.g. "@@HtmlBodyPreviewMsg@@").
        /// </summary>
        private void ItemListOnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ControlOwned != ControlOwned.Destination || mPublisher == null || _listControl.ItemList.SelectedItems.Count != 1)
                {
                    return;
                }

                ItemInfo item = (ItemInfo)_listControl.ItemList.SelectedItems[0].Tag;
                DataInfo data = mPublisher.EsWrapper.GetDataItem(item.Description.obj_id);
                _previewTab.TabPages.Clear();
                if (data == null)
                {
                    return;
                }

                foreach (Data view in data.Views)
                {
                    TabPage page = new TabPage(string.IsNullOrEmpty(view.Caption) ? view.Type.ToString() : Utils.ParseString(view.Caption, true, false));
                    page.Controls.Add(CreateView(view));
                    _previewTab.TabPages.Add(page);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ItemListOnSelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// An RTF view (base64) in a rich text box, an HTML one in a browser where one renders
        /// (else its text), a table a row a line, attachments by name, text as it is.
        /// </summary>
        private static Control CreateView(Data view)
        {
            if (view.Type == ViewMode.Rtf && !string.IsNullOrEmpty(view.StringValue))
            {
                RichTextBox rtf = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Colors.RtfPreviewBackColor };
                rtf.Rtf = Encoding.Default.GetString(Convert.FromBase64String(view.StringValue)).TrimEnd('\0');
                return rtf;
            }

            if (view.Type == ViewMode.Html && MainMessageControl.IsBrowserView)
            {
                return new UGWebBrowser { Dock = DockStyle.Fill, DocumentText = view.StringValue };
            }

            List<string> lines = new List<string>();
            switch (view.Type)
            {
                case ViewMode.Table:
                    if (view.Table.Data != null)
                    {
                        foreach (List<string> row in view.Table.Data)
                        {
                            lines.Add(string.Join("\t", row));
                        }
                    }
                    break;
                case ViewMode.Attachments:
                    foreach (AsyncClient.DataTypes.Full.FileInfo file in view.Files)
                    {
                        lines.Add(file.Name);
                    }
                    break;
                case ViewMode.Html:
                    lines.Add(WebUtility.HtmlDecode(Regex.Replace(view.StringValue ?? string.Empty, "<[^>]+>", string.Empty)));
                    break;
                default:
                    lines.Add(view.StringValue);
                    break;
            }

            return new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                BackColor = Colors.PreviewBackColor,
                Text = string.Join(Environment.NewLine, lines)
            };
        }
    }
}
