namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// The id of a browsed object: its own number, its parent's id, the number of the mailbox it
    /// lies in, and its id on the Exchange web service.
    /// </summary>
    public class ObjId
    {
        public ulong Id;
        public ObjId Parent;
        public ulong RootId;
        public string EWSid;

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
