using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// The number of a browsed object.
    /// </summary>
    public class BaseId
    {
        public ulong Id;
    }

    /// <summary>
    /// Where a node, item or data block belongs: its id, its parent's, its mailbox root's, its
    /// kind and the previews it offers.
    /// </summary>
    public class Description
    {
        public ObjId obj_id;
        public ObjId Parent;
        public ulong RootId;
        public BaseId base_id = new BaseId();
        public string Alias;
        public DataState DataState;
        public NodeType Type;
        public int TypeView;
    }

    /// <summary>
    /// A node of the browsed tree: a server, a mailbox or a folder.
    /// </summary>
    public class NodeInfo
    {
        public Description Description = new Description();
        public string Name;
        public NodeType Type;
        public int IconId;
        public SubView CountType;
        public ListMode ListMode;
    }

    /// <summary>
    /// An item of a folder with the cells of its list row.
    /// </summary>
    public class ItemInfo
    {
        public Description Description = new Description();
        public string Name;
        public List<Field> Data;
    }

    /// <summary>
    /// What the preview shows for a node or an item: one view a kind.
    /// </summary>
    public class DataInfo
    {
        public Description Description = new Description();
        public List<Data> Views = new List<Data>();
    }

    /// <summary>
    /// One preview: text, HTML, RTF (base64), a property table or attachments.
    /// </summary>
    public class Data
    {
        public ViewMode Type;
        public string Caption;
        public string StringValue;
        public Table Table = new Table();
        public List<FileInfo> Files = new List<FileInfo>();
    }

    public class Table
    {
        public List<string> Columns = new List<string>();
        public List<List<string>> Data;
    }

    /// <summary>
    /// An attachment: AType 1 for an attached item, 0 for a file.
    /// </summary>
    public class FileInfo
    {
        public byte AType;
        public IconID Icon;
        public string Name;
        public byte[] Body;
    }

    /// <summary>
    /// A cell of an item's list row; ColumnMask names the lists (search, mail, date) that show it.
    /// </summary>
    public class Field
    {
        public const int SearchColumnNo = 0;
        public const int MailColumnNo = 1;
        public const int DateColumnNo = 2;

        public string Name;
        public TableItemType Type;
        public int Icon;
        public string Text;
        public DateTime Time;
        public List<int> ColumnMask = new List<int>();
    }
}
