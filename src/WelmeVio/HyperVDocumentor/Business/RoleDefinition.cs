/*
 * Extends BaseDefinition with a list of child roles, which lets roles nest to any depth.
 */
using System.Collections.Generic;
namespace WelmeVio.HyperVDocumentor.Business
{
    public class RoleDefinition : BaseDefinition
    {
        #region "Constructor"
        public RoleDefinition()
        {
            _roles = new List<RoleDefinition>();
        }
        #endregion


        #region "Variables"
        /// <summary>
        /// Created once in the constructor; because the property has no setter, children are added
        /// to this list.
        /// </summary>
        private readonly List<RoleDefinition> _roles;
        #endregion


        #region "Properties"

        public List<RoleDefinition> Roles
        {
            get
            {
                return _roles;
            }
        }
        #endregion
    }
}
