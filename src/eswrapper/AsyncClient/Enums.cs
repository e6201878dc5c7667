using System;

namespace AsyncClient.DataTypes.Enums
{
    /// <summary>
    /// The icons the browser shows for servers, mailboxes, folders, items and attachments.
    /// </summary>
    public enum IconID
    {
        None,
        Server,
        Mailbox,
        MailboxRoot,
        MessageFolder,
        CalendarFolder,
        ContactFolder,
        NotesFolder,
        TaskFolder,
        JournalFolder,
        MessageItem,
        ESDistList,
        ESPosting,
        ESRSS,
        AttachFile,
        PaperClip
    }

    public enum NodeType
    {
        Server,
        Mailbox,
        Folder,
        Item
    }

    /// <summary>
    /// What a cell of an item's list row holds.
    /// </summary>
    public enum TableItemType
    {
        Icon,
        Attach,
        Text,
        Date
    }

    public enum DataState
    {
        Idle
    }

    /// <summary>
    /// What a tree node counts: its child nodes, or child nodes and items.
    /// </summary>
    public enum SubView
    {
        ChildCount,
        Both
    }

    public enum ListMode
    {
        List,
        Both
    }

    /// <summary>
    /// The previews a data block offers; one block's TypeView holds several as flags.
    /// </summary>
    [Flags]
    public enum ViewMode
    {
        None = 0,
        Text = 1,
        Html = 2,
        Rtf = 4,
        Table = 8,
        Attachments = 16
    }
}
