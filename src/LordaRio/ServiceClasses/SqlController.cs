namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Numbers the search tabs of the open database: each search gets the next id; a new file
    /// starts again after the fixed workspaces (browse and destination).
    /// </summary>
    public class SqlController
    {
        private int _searchCounter;

        public SqlController()
        {
            RefreshSearchCounter();
        }

        public int NextSearchId()
        {
            return ++_searchCounter;
        }

        public void RefreshSearchCounter()
        {
            _searchCounter = (int)LordaRio.UI.ControlOwned.Destination;
        }
    }
}
