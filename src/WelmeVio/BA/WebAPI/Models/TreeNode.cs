/*
 * Entries of a browsable tree served by the API. A TreeNode holds a node's name, key, URL, MIME
 * type, size, display flags, directory flag and modification time. It also holds an optional
 * detail object whose subclass carries data specific to that kind of node. TreeNodes collects one
 * level's child nodes and files, plus a detail for that level.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
    public class TreeNode
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Url { get; set; }
        public string MIMEType { get; set; }
        public ulong Size { get; set; }

        public string Icon { get; set; }
        public bool ShowIcon { get; set; }

        public bool Expanded { get; set; }

        public bool IsDirectory { get; set; }

        public DateTime LastMDateTime { get; set; }

        public TreeNodeDetail Detail { get; set; }
    }

    public class TreeNodes
    {
        public List<TreeNode> Children { get; set; }
        public List<TreeNode> Files { get; set; }

        public TreeNodeDetail Detail { get; set; }
    }
}
