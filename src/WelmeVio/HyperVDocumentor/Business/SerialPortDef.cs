/*
 * Describes one serial port as four independent values; setting PipeName or RemoteComputer does
 * not change HasAttachment, so callers keep that flag consistent themselves.
 */
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    /// <summary>
    /// Used as the element name when this class is the XmlSerializer root.
    /// </summary>
    [XmlRoot(ElementName = "SerialPort")]
    public class SerialPortDef
    {
        #region Variables
        private string _remoteComputer;
        private string _pipeName;
        /// <summary>
        /// Defaults to 0 until set; the setter accepts any int.
        /// </summary>
        private int _portNumber;
        /// <summary>
        /// False by default, so a new instance reads as unattached.
        /// </summary>
        private bool _hasAttachment;
        #endregion


        #region Properties

        public bool HasAttachment
        {
            get
            {
                return _hasAttachment;
            }
            set
            {
                _hasAttachment = value;
            }
        }

        public string PipeName
        {
            get
            {
                return _pipeName;
            }
            set
            {
                _pipeName = value;
            }
        }

        public string RemoteComputer
        {
            get
            {
                return _remoteComputer;
            }
            set
            {
                _remoteComputer = value;
            }
        }

        public int PortNumber
        {
            get
            {
                return _portNumber;
            }
            set
            {
                _portNumber = value;
            }
        }
        #endregion
    }
}
