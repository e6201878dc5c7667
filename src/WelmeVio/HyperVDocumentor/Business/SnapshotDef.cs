/*
 * Pairs a snapshot identifier and node number with its own GuestVmConfig; both constructors create
 * that config, so SnapshotConfig is not null after construction.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    public class SnapshotDef
    {
        #region Constructors
        public SnapshotDef()
        {
            _snapshotConfig = new GuestVmConfig();
        }

        /// <summary>
        /// Passes the mapper straight into the GuestVmConfig constructor, and how it is used is up
        /// to that class.
        /// </summary>
        public SnapshotDef(ConfigFileMapper mapper)
        {
            _snapshotConfig = new GuestVmConfig(mapper);
        }
        #endregion

        #region Variables
        private string _snapshotID;
        /// <summary>
        /// Has a setter, so the config built in the constructor can be replaced, including by null.
        /// </summary>
        private GuestVmConfig _snapshotConfig;
        private short _snapshotNodeNumber;
        #endregion


        #region Properties
        public string SnapshotId
        {
            get
            {
                return _snapshotID;
            }
            set
            {
                _snapshotID = value;
            }
        }

        public GuestVmConfig SnapshotConfig
        {
            get
            {
                return _snapshotConfig;
            }
            set
            {
                _snapshotConfig = value;
            }
        }

        public short SnapshotNodeNumber
        {
            get
            {
                return _snapshotNodeNumber;
            }
            set
            {
                _snapshotNodeNumber = value;
            }
        }
    #endregion
    
    }
}
