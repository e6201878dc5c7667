/*
 * Holds one application group as a plain data object: its name, description, group type, an LDAP
 * query string, and two participant sets, one for members and one for exclusions. Each participant
 * set can list other application groups, so groups can nest inside each other. The class stores
 * values and checks none of them.
 */
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class ApplicationGroupDefinition
    {
        private string _name;
        private string _description;
        private string _groupType;
        private string _ldapQuery;
        private ApplicationGroupParticipantDefinition _members;
        private ApplicationGroupParticipantDefinition _exclusions;

        
        /// <summary>
        /// Creates empty member and exclusion sets so callers can add participants to a new group
        /// without a null check. The setters below can still replace them with null.
        /// </summary>
        public ApplicationGroupDefinition()
        {
            _members = new ApplicationGroupParticipantDefinition();
            _exclusions = new ApplicationGroupParticipantDefinition();
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        public string GroupType
        {
            get
            {
                return _groupType;
            }
            set
            {
                _groupType = value;
            }
        }
        public string LdapQuery
        {
            get
            {
                return _ldapQuery;
            }
            set
            {
                _ldapQuery = value;
            }
        }
        public ApplicationGroupParticipantDefinition Members
        {
            get
            {
                return _members;
            }
            set
            {
                _members = value;
            }
        }
        /// <summary>
        /// Serialized as an element named Exclusions, alongside Members.
        /// </summary>
        [XmlElement("Exclusions")]
        public ApplicationGroupParticipantDefinition Exclusions
        {
            get
            {
                return _exclusions;
            }
            set
            {
                _exclusions = value;
            }
        }
    }


}
