/*
 * Describes one storage controller by its type, its number and a list of StorageDefiniton entries
 * attached to it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    /// <summary>
    /// Explicit values keep each member's number fixed even if the members are reordered.
    /// </summary>
    public enum StorageControllerTypeEnum
    {
        SCSI = 0,
        IDE = 1,
        VFD = 2,
        SCSI_NoDrive = 3
    }

    [XmlRoot(ElementName = "StorageController")]
    public class StorageControllerDef
    {
        #region Constructors
        /// <summary>
        /// The list must exist here because Definitions has no setter; XmlSerializer and callers
        /// add items to this instance.
        /// </summary>
        public StorageControllerDef()
        {
            _storageDefinitons = new List<StorageDefiniton>();
        }
        #endregion

        #region Variables
        private StorageControllerTypeEnum _type;
        private readonly List<StorageDefiniton> _storageDefinitons;
        private int _controllerNumber;
        #endregion


        #region Properties
        public StorageControllerTypeEnum Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes the list inside a wrapper element named Definition.
        /// </summary>
        [XmlArray("Definition")]
        public List<StorageDefiniton> Definitions
        {
            get
            {
                return _storageDefinitons;
            }
        }

        public int ControllerNumber
        {
            get
            {
                return _controllerNumber;
            }
            set
            {
                _controllerNumber = value;
            }
        }
    #endregion
    
    }
}
