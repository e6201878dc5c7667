namespace eswrapper.xmlparser
{
    /// <summary>
    /// The parsers of items that can recur (appointments, tasks, meetings); the recurrence itself
    /// is read and written by XmlParserRecurrence, under the item's "Recurrence" element.
    /// </summary>
    abstract class XmlParserWithRecurrence : XmlParser
    {
        protected XmlParserRecurrence m_recurrenceParser = new XmlParserRecurrence();
    }
}
