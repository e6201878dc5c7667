/*
 * Name and description of one operation, filled by HostConfigMapper from an AzOperation node's
 * Name and Description attributes, both of which must exist.
 */
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class OperationDefinition
    {
        private string _name;
        private string _description;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
