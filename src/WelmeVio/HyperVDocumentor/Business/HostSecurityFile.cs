/*
 * Collects the top-level application groups and the application security definitions of one policy
 * document by asking a HostConfigMapper for each in turn. Only the constructor that takes a mapper
 * creates the two lists, and SelfPopulate must then be called to fill them.
 */
using System;
using System.Collections.Generic;
using WelmeVio.HyperVDocumentator.Utility;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class HostSecurityFile
    {
        #region Variables

        private readonly List<HostSecurityDefinition> _securityDefinitions;
        private readonly List<ApplicationGroupDefinition> _applicationGroups;
        private readonly HostConfigMapper _configMapper;

        #endregion Variables

        #region Constructors

        public HostSecurityFile()
        {
        }

        public HostSecurityFile(HostConfigMapper configMapper)
        {
            _applicationGroups = new List<ApplicationGroupDefinition>();
            _securityDefinitions = new List<HostSecurityDefinition>();
            _configMapper = configMapper;
        }

        #endregion

        #region Properties

        public List<ApplicationGroupDefinition> ApplicationGroups
        {
            get { return _applicationGroups; }
        }

        public List<HostSecurityDefinition> SecurityDefinitions
        {
            get { return _securityDefinitions; }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Throws ApplicationException when there is no mapper. GetValues returns null when the
        /// document has no matching nodes, so each list is filled only when something was found and
        /// otherwise stays empty. The groups read here are only those directly under the root.
        /// </summary>
        public void SelfPopulate()
        {
            if (_configMapper == null)
            {
                throw new ApplicationException("Host Security Definition requires an instance of HostConfigMapper in order to self populate.");
            }


            List<ApplicationGroupDefinition> applicationGroups = _configMapper.GetValues<ApplicationGroupDefinition>("ApplicationGroup");
            if (applicationGroups != null)
            {
                HyperVConfigFileUtility.PopulateMemberList(ApplicationGroups, applicationGroups);
            }

            List<HostSecurityDefinition> securityDefinitions = _configMapper.GetValues<HostSecurityDefinition>("HostSecurityDefinition");
            if (securityDefinitions != null)
            {
                HyperVConfigFileUtility.PopulateMemberList(SecurityDefinitions, securityDefinitions);
            }
        }

        #endregion
    }
}
