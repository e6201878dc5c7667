using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// The web service item a parser fills for its kind: the message kinds (notes, activities,
    /// sticky notes, meetings) a MessageType, posts a PostItemType, appointments, contacts and
    /// tasks their own types, the others a plain ItemType; None gives null.
    /// </summary>
    static class FactoryItemType
    {
        public static ItemType CreateItemType(ItemTypesEnum type)
        {
            switch (type)
            {
                case ItemTypesEnum.Note:
                case ItemTypesEnum.Activity:
                case ItemTypesEnum.StickyNote:
                case ItemTypesEnum.Meeting:
                    return new MessageType();
                case ItemTypesEnum.Post:
                    return new PostItemType();
                case ItemTypesEnum.Appointment:
                    return new CalendarItemType();
                case ItemTypesEnum.Contact:
                    return new ContactItemType();
                case ItemTypesEnum.Task:
                    return new TaskType();
                case ItemTypesEnum.None:
                    return null;
                default:
                    return new ItemType();
            }
        }
    }
}
