/*
 * Abstract base for the application and scope levels of a policy, holding their groups, role
 * definitions, task definitions and role assignments. The lists are created in the constructor and
 * exposed without setters, so they are never null and HostConfigMapper fills them by adding to
 * them. Because both levels share this shape, one method can process either level.
 */
using System.Collections.Generic;

namespace WelmeVio.HyperVDocumentor.Business
{
    public abstract class SecurityDefinition
    {
        #region Variables

        private readonly List<RoleDefinition> _rolesDefinitions;
        private readonly List<TaskDefinition> _taskDefinitions;
        private readonly List<RoleAssignmentDefinition> _roleAssignments;
        private readonly List<ApplicationGroupDefinition> _groups;

        #endregion

        #region Constructors

        protected SecurityDefinition()
        {
            _rolesDefinitions = new List<RoleDefinition>();
            _groups = new List<ApplicationGroupDefinition>();
            _roleAssignments = new List<RoleAssignmentDefinition>();
            _taskDefinitions = new List<TaskDefinition>();
        }

        #endregion

        #region Properties

        public List<RoleDefinition> RolesDefinitions
        {
            get { return _rolesDefinitions; }
        }

        public List<TaskDefinition> TaskDefinitions
        {
            get { return _taskDefinitions; }
        }

        public List<RoleAssignmentDefinition> RoleAssignments
        {
            get { return _roleAssignments; }
        }

        public List<ApplicationGroupDefinition> Groups
        {
            get { return _groups; }
        }

        #endregion
    }
}
