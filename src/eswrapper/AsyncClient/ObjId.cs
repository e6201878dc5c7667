using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// The id of a browsed object: its own number, its parent's id, the number of the mailbox it
    /// lies in, its id on the Exchange web service and its kind.
    /// </summary>
    public class ObjId : BaseId
    {
        public ObjId Parent;
        public ulong RootId;
        public string EWSid;
        public NodeType Type;

        public ObjId()
        {
            Parent = new ObjId(0);
        }

        private ObjId(ulong id)
        {
            Id = id;
        }
    }
}
