/*
 * Lists the participants of an application group in two independent collections: names of Windows
 * user groups as plain strings, and nested application group definitions. Each collection is
 * created once in the constructor and exposed only through a getter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    public class ApplicationGroupParticipantDefinition
    {
        /// <summary>
        /// Readonly and never reassigned, so callers fill or clear these lists in place and cannot
        /// swap in null.
        /// </summary>
        private readonly List<ApplicationGroupDefinition> _authorizationManagerMember;
        private readonly List<System.String> _windowsUserGroupMember;

        public ApplicationGroupParticipantDefinition()
        {
            _authorizationManagerMember = new List<ApplicationGroupDefinition>();
            _windowsUserGroupMember = new List<System.String>();
        }

        public List<System.String> WindowsUserGroupMember
        {
            get { return _windowsUserGroupMember; }
        }

        public List<ApplicationGroupDefinition> AuthorizationManagerMember
        {
            get { return _authorizationManagerMember; }
        }
    }
}
