namespace eswrapper.xmlparser
{
    /// <summary>
    /// The kinds of item the XML form holds, named as its ItemType element writes them.
    /// </summary>
    enum ItemTypesEnum
    {
        None,
        Note,
        Task,
        Appointment,
        Contact,
        File,
        Item,
        Activity,
        StickyNote,
        Meeting,
        Post,
        DistList
    }
}
