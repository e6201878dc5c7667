/*
 * Data holder for one virtual network adapter's MAC, connection and VLAN settings; each field
 * keeps its type's default until its setter runs. XmlRoot names the root element NetworkAdapter
 * under XmlSerializer. GuestVmConfig fills one list from both the standard and the legacy adapter
 * keys, so both kinds share this type and the same list.
 */
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{

    [XmlRoot(ElementName="NetworkAdapter")]
    public class NetworkAdapterDef
    {
        private bool _isLegacy;
        private string _networkDescription;
        private bool _macAddressIsStatic;
        private string _macAddress;
        private bool _isConnected;
        private int _vLanId;
        private bool _vLanEnabled;

        public bool IsLegacy
        {
            get { return _isLegacy; }
            set { _isLegacy = value; }
        }

        public string NetworkDescription
        {
            get { return _networkDescription; }
            set { _networkDescription = value; }
        }

        public bool MacAddressIsStatic
        {
            get { return _macAddressIsStatic; }
            set { _macAddressIsStatic = value; }
        }

        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        public int VLanId
        {
            get { return _vLanId; }
            set { _vLanId = value; }
        }

        public bool VLanEnabled
        {
            get { return _vLanEnabled; }
            set { _vLanEnabled = value; }
        }
    }
}
