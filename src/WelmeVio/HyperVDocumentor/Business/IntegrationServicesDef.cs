/*
 * Data holder for one integration service: a description and whether the guest offers it, which is
 * false until set. XmlRoot names the root element IntegrationService under XmlSerializer.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "IntegrationService")]
    public class IntegrationServicesDef
    {
        private bool _serviceOffered = false;
        private string _serviceDescription;

        public bool ServiceOffered
        {
            get { return _serviceOffered; }
            set { _serviceOffered = value; }
        }

        public string ServiceDescription
        {
            get { return _serviceDescription; }
            set { _serviceDescription = value; }
        }
    }
}
