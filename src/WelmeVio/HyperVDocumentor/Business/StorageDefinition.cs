/*
 * Describes one drive: its channel, drive type, location and display label, each stored and
 * returned unchanged.
 */
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    /// <summary>
    /// Values are fixed at 0 to 3; a new StorageDefiniton reports 0 (HDD) until DriveType is set.
    /// </summary>
    public enum DriveTypeEnum
    {
        HDD = 0,
        VHD = 1,
        ISO = 2,
        VFD = 3
    }

    /// <summary>
    /// Sets the root element name for XmlSerializer; the class name keeps its own spelling,
    /// StorageDefiniton.
    /// </summary>
    [XmlRoot(ElementName = "StorageDefinition", DataType = "string")]
    public class StorageDefiniton
    {
        #region Variables
        /// <summary>
        /// Starts at 0, and the setter accepts any int.
        /// </summary>
        private int _channelLocation;
        private DriveTypeEnum _driveType;
        /// <summary>
        /// Both strings start as null.
        /// </summary>
        private string _hardDriveLocation;
        private string _hardDriveDisplayLabel;
        #endregion

        #region Properties
        public int ChannelLocation
        {
            get
            {
                return _channelLocation;
            }
            set
            {
                _channelLocation = value;
            }
        }

        public DriveTypeEnum DriveType
        {
            get
            {
                return _driveType;
            }
            set
            {
                _driveType = value;
            }
        }

        public string HardDriveLocation
        {
            get
            {
                return _hardDriveLocation;
            }
            set
            {
                _hardDriveLocation = value;
            }
        }

        public string HardDriveDisplayLabel
        {
            get
            {
                return _hardDriveDisplayLabel;
            }
            set
            {
                _hardDriveDisplayLabel = value;
            }
        }
    #endregion
    }
}
