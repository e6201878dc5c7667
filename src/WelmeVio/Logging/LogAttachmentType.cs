using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// What the attachment string of a log call holds: text to add to the entry, or the path of a
    /// file to attach.
    /// </summary>
    [Serializable]
    public enum LogAttachmentType
    {
        Text,
        File
    }
}
