namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using AsyncClient.DataTypes.Full;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;

    /// <summary>
    /// The folder tree of a workspace: a server's node, its mailboxes under it and their folders
    /// under their parents, each TreeNode holding its NodeInfo. Typing selects the next node whose
    /// name starts with what was typed in the last second (the search in the tree).
    /// </summary>
    public class UGTreeControl : UGContainer
    {
        private const int SearchKeyInterval = 1000;

        private readonly TreeView _nodeTree;
        private string _searchText = string.Empty;
        private DateTime _lastSearchKey = DateTime.MinValue;

        public UGTreeControl()
        {
            _nodeTree = new TreeView
            {
                Dock = DockStyle.Fill,
                Name = "NodeTree",
                HideSelection = false,
                BorderStyle = BorderStyle.None,
                BackColor = Colors.TreeBackColor,
                ForeColor = Colors.FontColor
            };
            _nodeTree.KeyPress += NodeTreeOnKeyPress;
            Controls.Add(_nodeTree);
            ControlFiller();
        }

        public TreeView NodeTree
        {
            get { return _nodeTree; }
        }

        /// <summary>
        /// True while the user is typing a node name into the tree.
        /// </summary>
        public bool IsSearchInTree
        {
            get { return _searchText.Length > 0 && (DateTime.Now - _lastSearchKey).TotalMilliseconds < SearchKeyInterval; }
        }

        /// <summary>
        /// The mailboxes' nodes: the roots of the connections' folder trees.
        /// </summary>
        public List<TreeNode> MailboxNodes
        {
            get
            {
                List<TreeNode> mailboxes = new List<TreeNode>();
                foreach (TreeNode server in _nodeTree.Nodes)
                {
                    foreach (TreeNode mailbox in server.Nodes)
                    {
                        mailboxes.Add(mailbox);
                    }
                }
                return mailboxes;
            }
        }

        public void AddServerNode(NodeInfo node)
        {
            if (FindServerNode(node.Name) == null)
            {
                _nodeTree.Nodes.Add(CreateNode(node));
            }
        }

        /// <summary>
        /// A mailbox goes under the last server added.
        /// </summary>
        public void AddMailboxNode(NodeInfo node)
        {
            TreeNodeCollection parent = _nodeTree.Nodes.Count > 0 ? _nodeTree.Nodes[_nodeTree.Nodes.Count - 1].Nodes : _nodeTree.Nodes;
            TreeNode mailbox = CreateNode(node);
            parent.Add(mailbox);
            mailbox.EnsureVisible();
        }

        /// <summary>
        /// Each folder goes under the node of its parent; one whose parent is not in the tree is
        /// left out.
        /// </summary>
        public void AddNodes(List<NodeInfo> nodes)
        {
            _nodeTree.BeginUpdate();
            try
            {
                foreach (NodeInfo node in nodes)
                {
                    TreeNode parent = node.Description.Parent == null ? null : FindNode(_nodeTree.Nodes, node.Description.Parent.Id);
                    if (parent != null)
                    {
                        parent.Nodes.Add(CreateNode(node));
                        parent.Expand();
                    }
                }
            }
            finally
            {
                _nodeTree.EndUpdate();
            }
        }

        /// <summary>
        /// Selects the mailbox node of that root id (a mailbox's base id, as its folders').
        /// </summary>
        public bool SelectMailbox(BaseId id)
        {
            foreach (TreeNode mailbox in MailboxNodes)
            {
                NodeInfo info = (NodeInfo)mailbox.Tag;
                if (info.Description.base_id.Id == id.Id)
                {
                    _nodeTree.SelectedNode = mailbox;
                    mailbox.EnsureVisible();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the mailbox of that root id out of the tree, and its server when no other mailbox
        /// of it is left.
        /// </summary>
        public void RemoveMailbox(BaseId id)
        {
            foreach (TreeNode mailbox in MailboxNodes)
            {
                if (((NodeInfo)mailbox.Tag).Description.base_id.Id == id.Id)
                {
                    TreeNode server = mailbox.Parent;
                    mailbox.Remove();
                    if (server != null && server.Nodes.Count == 0)
                    {
                        server.Remove();
                    }
                }
            }
        }

        private static TreeNode CreateNode(NodeInfo node)
        {
            return new TreeNode(node.Name) { Tag = node };
        }

        private TreeNode FindServerNode(string name)
        {
            foreach (TreeNode server in _nodeTree.Nodes)
            {
                if (string.Equals(server.Text, name, StringComparison.OrdinalIgnoreCase))
                {
                    return server;
                }
            }
            return null;
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, ulong id)
        {
            foreach (TreeNode node in nodes)
            {
                NodeInfo info = (NodeInfo)node.Tag;
                if (info.Description.obj_id != null && info.Description.obj_id.Id == id)
                {
                    return node;
                }
                TreeNode found = FindNode(node.Nodes, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void NodeTreeOnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar))
            {
                _searchText = string.Empty;
                return;
            }

            if (!IsSearchInTree)
            {
                _searchText = string.Empty;
            }
            _searchText += e.KeyChar;
            _lastSearchKey = DateTime.Now;

            TreeNode found = FindVisibleNode(_nodeTree.Nodes, _searchText);
            if (found != null)
            {
                _nodeTree.SelectedNode = found;
            }
            e.Handled = true;
        }

        private static TreeNode FindVisibleNode(TreeNodeCollection nodes, string prefix)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    return node;
                }
                if (node.IsExpanded)
                {
                    TreeNode found = FindVisibleNode(node.Nodes, prefix);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
