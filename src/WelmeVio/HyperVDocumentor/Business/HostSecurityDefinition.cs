/*
 * A security definition for one AzApplication node: the inherited groups, roles, tasks and
 * assignments, plus a list of its direct AzScope children, each built as a ScopeDefinition.
 */
using System.Collections.Generic;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class HostSecurityDefinition : SecurityDefinition
    {
        #region Variables

        private readonly List<ScopeDefinition> _scopes;

        #endregion

        #region Properties

        public List<ScopeDefinition> Scopes
        {
            get { return _scopes; }
        }

        #endregion

        #region Constructors

        public HostSecurityDefinition()
        {
            _scopes = new List<ScopeDefinition>();
        }

        #endregion
    }
}
