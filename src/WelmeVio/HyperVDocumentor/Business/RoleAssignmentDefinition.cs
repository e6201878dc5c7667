/*
 * Groups a role, a name, a description, a list of group name strings and a list of application
 * groups. The constructor creates all three reference members, so a new instance never starts with
 * a null list or role.
 */
using System.Collections.Generic;
namespace WelmeVio.HyperVDocumentor.Business
{
    public class RoleAssignmentDefinition
    {
        #region "Constructor"
        /// <summary>
        /// Keep these allocations: the two list properties have no setters, so callers can only
        /// fill these instances.
        /// </summary>
        public RoleAssignmentDefinition()
        {
            _windowsUsersGroup = new List<string>();
            _applicationGroups = new List<ApplicationGroupDefinition>();
            _role = new RoleDefinition();
        }
        #endregion

        #region "Variables"
        /// <summary>
        /// Unlike the lists, this field is not readonly, so Role can be swapped out or set to null
        /// after construction.
        /// </summary>
        private RoleDefinition _role;
        private readonly List<string> _windowsUsersGroup;
        private readonly List<ApplicationGroupDefinition> _applicationGroups;
        /// <summary>
        /// Name and Description start as null.
        /// </summary>
        private string _name;
        private string _description;
        #endregion

        #region "Properties"
        public RoleDefinition Role
        {
            get
            {
                return _role;
            }
            set
            {
                _role = value;
            }
        }

        public List<string> WindowsUsersGroup
        {
            get
            {
                return _windowsUsersGroup;
            }
        }

        public List<ApplicationGroupDefinition> ApplicationGroups
        {
            get
            {
                return _applicationGroups;
            }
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
    #endregion
    }
}
