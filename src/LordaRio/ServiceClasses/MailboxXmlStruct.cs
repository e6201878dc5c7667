namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A mailbox and the XML the server gave about it.
    /// </summary>
    public struct MailboxXmlStruct
    {
        public string Mailbox;
        public string XmlText;
    }
}
