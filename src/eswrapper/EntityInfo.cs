/*
 * Carries an object's ObjId, name, and item and folder counts.
 */
using AsyncClient.DataTypes.Full;

namespace eswrapper
{
    public class EntityInfo
    {
        public ObjId ID;
        public string name;
        public int itemCnt;
        public int folderCnt;

        public EntityInfo()
        {
        }

        public EntityInfo(ulong idObj, ulong idParent, ulong idMailbox, string idEWS, string name, int cntItem = 0, int cntFolder = 0)
        {
            // Parent = { Id = ... } sets Id on the Parent object that ObjId already holds instead
            // of creating a new one, so that object must already exist.
            var id = new ObjId { Id = idObj, Parent = { Id = idParent }, RootId = idMailbox, EWSid = idEWS };
            ID = id;
            this.name = name;
            itemCnt = cntItem;
            folderCnt = cntFolder;
        }
    }
}
