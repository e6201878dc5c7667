/*
 * Describes an authorization rule as script text, a script path and a script type, all stored as
 * free strings. It also provides an abstract base for named definitions that carry a description,
 * task and operation lists and one such rule.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class AuthorizationRuleDefinition
    {
        private string _scriptSourceCode;
        private string _scriptPath;
        private string _scriptType;

        public string ScriptSourceCode
        {
            get { return _scriptSourceCode; }
            set { _scriptSourceCode = value; }
        }

        public string ScriptPath
        {
            get { return _scriptPath; }
            set { _scriptPath = value; }
        }

        public string ScriptType
        {
            get { return _scriptType; }
            set { _scriptType = value; }
        }
    }

    /// <summary>
    /// Derived definitions inherit a name, description, tasks, operations and an authorization
    /// rule. Only the rule can be replaced through a setter.
    /// </summary>
    public abstract class BaseDefinition
    {
        private string _name;
        private string _description;
        private readonly List<TaskDefinition> _tasks;
        private AuthorizationRuleDefinition _authorization;
        private readonly List<OperationDefinition> _operations;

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

        public List<TaskDefinition> Tasks
        {
            get { return _tasks; }
        }

        public List<OperationDefinition> Operations
        {
            get { return _operations; }
        }

        /// <summary>
        /// Creates both lists and an empty rule up front, so a new derived instance never starts
        /// with a null collection or rule.
        /// </summary>
        protected BaseDefinition()
        {
            _tasks = new List<TaskDefinition>();
            _authorization = new AuthorizationRuleDefinition();
            _operations = new List<OperationDefinition>();
        }

        public AuthorizationRuleDefinition Authorization
        {
            get { return _authorization; }
            set { _authorization = value; }
        }
    }
}
