/*
 * Reads an XML policy document rooted at AzAdminManager into security definition objects.
 * GetValues looks up a logical name in a fixed table of XPath expressions, selects the matching
 * nodes, and passes the iterator to ExtractConfigurationValues, which picks a builder by the
 * requested type. The builders call each other recursively: applications and scopes share
 * ProcessHostScopeCommonElements, role and task definitions follow TaskLink and OperationLink
 * GUIDs through document-wide lookups, and groups follow member-group links. Member entries are
 * turned into names through the injected IConfigValueRetriever.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml.XPath;
using WelmeVio.HyperVDocumentator.Utility;
using WelmeVio.HyperVDocumentor.Persistance;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class HostConfigMapper
    {
        #region Fields

        private readonly XPathDocument _configFile;
        /// <summary>
        /// Maps a logical name to where its data lives. Top-level entries hold absolute paths from
        /// the document root; the four ApplicationGroupParticipant entries hold child element names
        /// that are evaluated against a group node.
        /// </summary>
        private readonly Dictionary<string, DataSourceDefinition> _classXPathMapping = new Dictionary<string, DataSourceDefinition>();
        /// <summary>
        /// Turns the text of Member and NonMember entries into the strings stored as Windows user
        /// or group names; every call passes null as the second argument.
        /// </summary>
        private readonly IConfigValueRetriever _userNameRetriever;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Throws ApplicationException for a null document. The retriever is first used when a
        /// Member or NonMember entry is resolved.
        /// </summary>
        public HostConfigMapper(XPathDocument configFile, IConfigValueRetriever userNameRetriever)
        {
            if (configFile == null)
            {
                throw new ApplicationException("Configuration file XML document passed in is null.");
            }

            _configFile = configFile;

            // This key selects only groups directly under the root; groups inside applications or
            // scopes are collected separately by ProcessHostScopeCommonElements.
            _classXPathMapping.Add("ApplicationGroup", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/AzAdminManager/AzApplicationGroup"));
            _classXPathMapping.Add("HostSecurityDefinition", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/AzAdminManager/AzApplication"));
            _classXPathMapping.Add("ApplicationGroupParticipant_Member", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "Member"));
            _classXPathMapping.Add("ApplicationGroupParticipant_GroupMember", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "AppMemberLink"));
            _classXPathMapping.Add("ApplicationGroupParticipant_NonMember", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "NonMember"));
            _classXPathMapping.Add("ApplicationGroupParticipant_NonGroupMember", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "AppNonMemberLink"));
            _userNameRetriever = userNameRetriever;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Returns null, not an empty list, when the path matches no nodes, so callers must check
        /// for null. An unknown name throws KeyNotFoundException from the dictionary, and a data
        /// source other than ConfigurationFile throws NotImplementedException.
        /// </summary>
        public List<T> GetValues<T>(string configPropertyName)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with multiple values.");
            DataSourceEnum dataSourceEnum = _classXPathMapping[configPropertyName].DataSource;
            if (dataSourceEnum == DataSourceEnum.ConfigurationFile)
            {
                XPathNavigator configNavigator = _configFile.CreateNavigator();
                string dataSourceParameter = _classXPathMapping[configPropertyName].DataSourceParameter;
                XPathNodeIterator iterator = configNavigator.Select(dataSourceParameter);
                return iterator.Count == 0 ? null : ExtractConfigurationValues<T>(iterator);
            }
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Chooses the builder by the full type name of T. A definition class that is renamed or
        /// moved to another namespace therefore falls to the default branch and is read as a typed
        /// node value. Each node the iterator visits yields one list item, in document order.
        /// </summary>
        private List<T> ExtractConfigurationValues<T>(XPathNodeIterator iterator)
        {
            List<T> listHolder = new List<T>();
            while (iterator.MoveNext())
            {
                switch (typeof(T).ToString())
                {
                    case "System.String":
                        // Strings, and any type without its own case, use the node's typed value
                        // converted to T by ValueAs.
                        listHolder.Add((T)iterator.Current.ValueAs(typeof(T)));
                        break;
                    case "WelmeVio.HyperVDocumentor.Business.ApplicationGroupDefinition":
                        listHolder.Add((T)Convert.ChangeType(ProcessApplicationGroupDefinition(iterator.Current), typeof(T)));
                        break;
                    case "WelmeVio.HyperVDocumentor.Business.HostSecurityDefinition":
                        listHolder.Add((T)Convert.ChangeType(ProcessHostSecurityDefinition(iterator.Current), typeof(T)));
                        break;
                    default:
                        listHolder.Add((T)iterator.Current.ValueAs(typeof(T)));
                        break;
                }
            }
            return listHolder;
        }

        /// <summary>
        /// Fills the four collections shared by applications and scopes. Every path is relative to
        /// dataNode, so only direct children are read. AzTask children are split on RoleDefinition:
        /// 'True' makes a role, a missing attribute or 'False' makes a task, and any other value,
        /// such as lowercase 'true', lands in neither list.
        /// </summary>
        private void ProcessHostScopeCommonElements(SecurityDefinition definition, XPathNavigator dataNode)
        {
            //Groups
            foreach (XPathNavigator appGroupNode in dataNode.Select("AzApplicationGroup"))
            {
                definition.Groups.Add(ProcessApplicationGroupDefinition(appGroupNode));
            }
            //Roles
            foreach (XPathNavigator roleDefinitionNode in dataNode.Select("AzTask[@RoleDefinition='True']"))
            {
                definition.RolesDefinitions.Add(ProcessRoleDefinition(roleDefinitionNode));
            }
            //Tasks
            foreach (XPathNavigator taskDefinitionNode in dataNode.Select("AzTask[not (@RoleDefinition) or @RoleDefinition='False']"))
            {
                definition.TaskDefinitions.Add(ProcessTaskDefinition(taskDefinitionNode));
            }
            //RoleAssignments
            foreach (XPathNavigator roleAssignmentsNode in dataNode.Select("AzRole"))
            {
                definition.RoleAssignments.Add(ProcessRoleAssignment(roleAssignmentsNode));
            }
        }

        /// <summary>
        /// Fills the shared collections first, then builds one ScopeDefinition per direct AzScope
        /// child. A scope runs the same common step, but its own AzScope children are not read.
        /// </summary>
        private HostSecurityDefinition ProcessHostSecurityDefinition(XPathNavigator hostSecurityDefinitionNode)
        {
            HostSecurityDefinition definition = new HostSecurityDefinition();

            ProcessHostScopeCommonElements(definition, hostSecurityDefinitionNode);
            foreach (XPathNavigator scopeNode in hostSecurityDefinitionNode.Select("AzScope"))
            {
                definition.Scopes.Add(ProcessScope(scopeNode));
            }

            return definition;
        }

        private ScopeDefinition ProcessScope(XPathNavigator scopeNode)
        {
            ScopeDefinition definition = new ScopeDefinition();

            // Name and Description are required here: SelectSingleNode returns null for a missing
            // attribute, and reading Value then throws NullReferenceException.
            definition.ScopeName = scopeNode.SelectSingleNode("@Name").Value;
            definition.ScopeDescription = scopeNode.SelectSingleNode("@Description").Value;
            ProcessHostScopeCommonElements(definition, scopeNode);

            return definition;
        }

        /// <summary>
        /// Builds an assignment from an AzRole node. Its first TaskLink names the role, Member
        /// entries become Windows names, and AppMemberLink entries become full group definitions.
        /// </summary>
        private RoleAssignmentDefinition ProcessRoleAssignment(XPathNavigator roleAssignmentsNode)
        {
            RoleAssignmentDefinition definition = new RoleAssignmentDefinition();

            definition.Name = roleAssignmentsNode.SelectSingleNode("@Name").Value;
            definition.Description = roleAssignmentsNode.SelectSingleNode("@Description") != null ? roleAssignmentsNode.SelectSingleNode("@Description").Value : "";

            // The TaskLink child is required. Its GUID is matched against every AzTask in the
            // document, because the leading // searches from the root and not from this node. If
            // nothing matches, ProcessRoleDefinition receives null and Role stays null.
            string taskGuid = roleAssignmentsNode.SelectSingleNode("TaskLink").Value;
            XPathNavigator roleDefinitionNode = roleAssignmentsNode.SelectSingleNode($"//AzTask[@Guid='{taskGuid}']");
            definition.Role = ProcessRoleDefinition(roleDefinitionNode);

            //either members
            foreach (XPathNavigator memberNode in roleAssignmentsNode.Select("Member"))
            {
                // The text of each Member is passed to the retriever, and the returned string is
                // stored as given.
                string windowUserName = _userNameRetriever.GetValue(memberNode.Value, null);
                definition.WindowsUsersGroup.Add(windowUserName);
            }
            //or member groups
            foreach (XPathNavigator memberGroupGuidNode in roleAssignmentsNode.Select("AppMemberLink"))
            {
                string refMemberGroupGuid = memberGroupGuidNode.Value;
                XPathNavigator memberGroupNode = memberGroupGuidNode.SelectSingleNode($"//AzApplicationGroup[@Guid='{refMemberGroupGuid}']");
                // A link to a GUID that no AzApplicationGroup in the document carries stops the
                // whole load with ApplicationException.
                if (memberGroupNode == null)
                {
                    throw new ApplicationException("Unabble to find referred memberGroup with group GUID:" + refMemberGroupGuid);
                }
                ApplicationGroupDefinition memberGroupDefinition = ProcessApplicationGroupDefinition(memberGroupNode);
                definition.ApplicationGroups.Add(memberGroupDefinition);
            }
            return definition;
        }

        /// <summary>
        /// Returns null for a null node, so callers can pass an unresolved lookup straight in. Name
        /// is required, while Description and the three authorization script fields become an empty
        /// string when absent. Referenced operations, tasks and roles are built by recursion, so a
        /// task linked from several places is built as a separate object for each link.
        /// </summary>
        private static RoleDefinition ProcessRoleDefinition(XPathNavigator roleDefinitionNode)
        {
            if (roleDefinitionNode == null) return null;
            RoleDefinition definition = new RoleDefinition();
            definition.Name = roleDefinitionNode.SelectSingleNode("@Name").Value;
            definition.Description = roleDefinitionNode.SelectSingleNode("@Description") != null ? roleDefinitionNode.SelectSingleNode("@Description").Value : "";
            definition.Authorization.ScriptPath = roleDefinitionNode.SelectSingleNode("@BizRuleImportedPath") != null ? roleDefinitionNode.SelectSingleNode("@BizRuleImportedPath").Value : "";
            definition.Authorization.ScriptType = roleDefinitionNode.SelectSingleNode("BizRuleLanguage") != null ? roleDefinitionNode.SelectSingleNode("BizRuleLanguage").Value : "";
            definition.Authorization.ScriptSourceCode = roleDefinitionNode.SelectSingleNode("BizRule") != null ? roleDefinitionNode.SelectSingleNode("BizRule").Value : "";
            ExtractReferencedOperation(roleDefinitionNode, definition.Operations);
            ExtractReferencedTask(roleDefinitionNode, definition.Tasks);
            ExtractReferencedRole(roleDefinitionNode, definition.Roles);
            return definition;
        }

        /// <summary>
        /// Follows each TaskLink child and keeps only targets marked RoleDefinition='True'.
        /// ExtractReferencedTask reads the same TaskLink children and keeps the other targets, so a
        /// resolved link lands in at most one of the two lists. A GUID with no matching role node
        /// is skipped.
        /// </summary>
        private static void ExtractReferencedRole(XPathNavigator currentNode, ICollection<RoleDefinition> roles)
        {
            foreach (XPathNavigator roleGuidNode in currentNode.Select("TaskLink"))
            {
                string refOperationGuid = roleGuidNode.Value;
                XPathNavigator refTaskNode = roleGuidNode.SelectSingleNode($"//AzTask[@Guid='{refOperationGuid}' and @RoleDefinition='True']");
                if (refTaskNode == null)
                {
                    continue;
                }

                RoleDefinition referencedRole = ProcessRoleDefinition(refTaskNode);
                roles.Add(referencedRole);
            }
        }

        /// <summary>
        /// Unlike task and role links, an OperationLink whose GUID matches no AzOperation is fatal:
        /// the builder returns null and this method throws ApplicationException naming the GUID.
        /// </summary>
        private static void ExtractReferencedOperation(XPathNavigator currentNode, ICollection<OperationDefinition> operationsList)
        {
            foreach (XPathNavigator operationGuidNode in currentNode.Select("OperationLink"))
            {
                string refOperationGuid = operationGuidNode.Value;
                XPathNavigator referedOperationNode = operationGuidNode.SelectSingleNode($"//AzOperation[@Guid='{refOperationGuid}']");
                OperationDefinition referedOperation = ProcessOperationDefinition(referedOperationNode);
                if (referedOperation == null)
                {
                    throw new ApplicationException("Can't process operation guid:" + refOperationGuid);
                }
                operationsList.Add(referedOperation);
            }
        }

        /// <summary>
        /// Same shape as ProcessRoleDefinition, except that Description is required here and nested
        /// roles are not collected.
        /// </summary>
        private static TaskDefinition ProcessTaskDefinition(XPathNavigator taskNode)
        {
            if (taskNode == null)
            {
                return null;
            }
            TaskDefinition definition = new TaskDefinition();
            definition.Name = taskNode.SelectSingleNode("@Name").Value;
            definition.Description = taskNode.SelectSingleNode("@Description").Value;
            definition.Authorization.ScriptPath = taskNode.SelectSingleNode("@BizRuleImportedPath") != null ? taskNode.SelectSingleNode("@BizRuleImportedPath").Value : "";
            definition.Authorization.ScriptType = taskNode.SelectSingleNode("BizRuleLanguage") != null ? taskNode.SelectSingleNode("BizRuleLanguage").Value : "";
            definition.Authorization.ScriptSourceCode = taskNode.SelectSingleNode("BizRule") != null ? taskNode.SelectSingleNode("BizRule").Value : "";
            ExtractReferencedOperation(taskNode, definition.Operations);
            ExtractReferencedTask(taskNode, definition.Tasks);
            return definition;
        }

        /// <summary>
        /// Keeps TaskLink targets that have no RoleDefinition attribute or have it set to 'False';
        /// a link that matches no such task is skipped.
        /// </summary>
        private static void ExtractReferencedTask(XPathNavigator currentNode, ICollection<TaskDefinition> tasks)
        {
            foreach (XPathNavigator taskOperationGuidNode in currentNode.Select("TaskLink"))
            {
                string refOperationGuid = taskOperationGuidNode.Value;
                XPathNavigator refTaskNode = taskOperationGuidNode.SelectSingleNode($"//AzTask[@Guid='{refOperationGuid}' and (not (@RoleDefinition) or @RoleDefinition='False')]");
                if (refTaskNode == null)
                {
                    continue;
                }

                TaskDefinition referencedTask = ProcessTaskDefinition(refTaskNode);

                if (referencedTask == null)
                {
                    throw new ApplicationException("Can't process task guid:" + refOperationGuid);
                }
                tasks.Add(referencedTask);
            }
        }

        /// <summary>
        /// Returns null for a missing node so that ExtractReferencedOperation can report the GUID;
        /// a node that is found must carry both Name and Description.
        /// </summary>
        private static OperationDefinition ProcessOperationDefinition(XPathNavigator operationNode)
        {
            if (operationNode != null)
            {
                OperationDefinition definition = new OperationDefinition();
                definition.Name = operationNode.SelectSingleNode("@Name").Value;
                definition.Description = operationNode.SelectSingleNode("@Description").Value;
                return definition;
            }
            return null;
        }

        /// <summary>
        /// Participants are read before GroupType, so an unrecognized type throws only after nested
        /// member groups have been built. "Basic" gives "Basic Application Group" with an empty
        /// query. "LdapQuery" gives "LDAP Query Application Group" and requires an LdapQuery child
        /// element. Any other value throws ApplicationException. The Name, Description and
        /// GroupType attributes are required.
        /// </summary>
        private ApplicationGroupDefinition ProcessApplicationGroupDefinition(XPathNavigator appGroupNode)
        {
            ApplicationGroupDefinition definition = new ApplicationGroupDefinition();

            definition.Name = appGroupNode.SelectSingleNode("@Name").Value;
            definition.Description = appGroupNode.SelectSingleNode("@Description").Value;
            //members section
            ProcessGroupParticipants(appGroupNode, definition);
            //group type
            string strGroupType = appGroupNode.SelectSingleNode("@GroupType").Value;
            switch (strGroupType)
            {
                case "Basic":
                    definition.GroupType = "Basic Application Group";
                    definition.LdapQuery = "";
                    break;
                case "LdapQuery":
                    definition.GroupType = "LDAP Query Application Group";
                    definition.LdapQuery = appGroupNode.SelectSingleNode("LdapQuery").Value;
                    break;
                default:
                    throw new ApplicationException("Unrecognized Application Group Type");
            }
            return definition;
        }

        /// <summary>
        /// Reads the four participant kinds using the child names from the mapping table. Member
        /// and NonMember entries go through the retriever into Members and Exclusions as names,
        /// while AppMemberLink and AppNonMemberLink GUIDs are resolved document-wide into full
        /// group definitions. The constructor maps all four kinds to ConfigurationFile, so the else
        /// branches throw only if that table is changed.
        /// </summary>
        private void ProcessGroupParticipants(XPathNavigator currentNode, ApplicationGroupDefinition groupDefinition)
        {
            DataSourceEnum dataSourceEnum = _classXPathMapping["ApplicationGroupParticipant_Member"].DataSource;
            if (dataSourceEnum == DataSourceEnum.ConfigurationFile)
            {
                foreach (XPathNavigator memberNode in currentNode.Select(_classXPathMapping["ApplicationGroupParticipant_Member"].DataSourceParameter))
                {
                    string windowUserName = _userNameRetriever.GetValue(memberNode.Value, null);
                    groupDefinition.Members.WindowsUserGroupMember.Add(windowUserName);
                }
            }
            else
            {
                throw new ApplicationException("Unrecognized Application Group Member Type");
            }
            dataSourceEnum = _classXPathMapping["ApplicationGroupParticipant_GroupMember"].DataSource;
            if (dataSourceEnum == DataSourceEnum.ConfigurationFile)
            {
                foreach (XPathNavigator memberGroupGuidNode in currentNode.Select(_classXPathMapping["ApplicationGroupParticipant_GroupMember"].DataSourceParameter))
                {
                    string refMemberGroupGuid = memberGroupGuidNode.Value;
                    XPathNavigator memberGroupNode = memberGroupGuidNode.SelectSingleNode($"//AzApplicationGroup[@Guid='{refMemberGroupGuid}']");
                    if (memberGroupNode == null)
                    {
                        throw new ApplicationException("Unabble to find referred memberGroup with group GUID:" + refMemberGroupGuid);
                    }
                    // Nested groups are built by recursion, so a group reached through several
                    // links appears as a separate copy for each link.
                    ApplicationGroupDefinition memberGroupDefinition = ProcessApplicationGroupDefinition(memberGroupNode);
                    groupDefinition.Members.AuthorizationManagerMember.Add(memberGroupDefinition);
                }
            }
            else
            {
                throw new ApplicationException("Unrecognized Application Group Member Type");
            }
            dataSourceEnum = _classXPathMapping["ApplicationGroupParticipant_NonMember"].DataSource;
            if (dataSourceEnum == DataSourceEnum.ConfigurationFile)
            {
                foreach (XPathNavigator nonMemberNode in currentNode.Select(_classXPathMapping["ApplicationGroupParticipant_NonMember"].DataSourceParameter))
                {
                    string windowUserName = _userNameRetriever.GetValue(nonMemberNode.Value, null);
                    groupDefinition.Exclusions.WindowsUserGroupMember.Add(windowUserName);
                }
            }
            else
            {
                throw new ApplicationException("Unrecognized Application Group Member Type");
            }
            dataSourceEnum = _classXPathMapping["ApplicationGroupParticipant_NonGroupMember"].DataSource;
            if (dataSourceEnum == DataSourceEnum.ConfigurationFile)
            {
                foreach (XPathNavigator nonMemberGroupGuidNode in currentNode.Select(_classXPathMapping["ApplicationGroupParticipant_NonGroupMember"].DataSourceParameter))
                {
                    string refNonMemberGroupGuid = nonMemberGroupGuidNode.Value;
                    XPathNavigator nonMemberGroupNode = nonMemberGroupGuidNode.SelectSingleNode($"//AzApplicationGroup[@Guid='{refNonMemberGroupGuid}']");
                    if (nonMemberGroupNode == null)
                    {
                        throw new ApplicationException("Unabble to find referred NonMemberGroup with group GUID:" + refNonMemberGroupGuid);
                    }
                    ApplicationGroupDefinition nonMemberGroupDefinition = ProcessApplicationGroupDefinition(nonMemberGroupNode);
                    groupDefinition.Exclusions.AuthorizationManagerMember.Add(nonMemberGroupDefinition);
                }
            }
            else
            {
                throw new ApplicationException("Unrecognized Application Group Member Type");
            }
        }
    }
}
