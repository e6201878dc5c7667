/*
 * Holds the settings for reaching a directory server: an optional host name and optional
 * credentials, fixed at construction because all three fields are readonly. A null Server means
 * the local server, and a null or empty Username means no explicit credentials are passed when
 * LDAPItem binds.
 */
namespace WelmeVio.SupportedApplications
{
    using System;

    [Serializable]
    public class DirectoryServer
    {
	    #region [Constructors]
            public DirectoryServer() { }
            public DirectoryServer(String server) { Server = server; }
            /// <summary>
            /// Leaves Server null, so this targets the local server with explicit credentials.
            /// </summary>
            public DirectoryServer(String username, String password) { Username = username; Password = password; }
            public DirectoryServer(String server, String username, String password) 
            { 
                Server = server; 
                Username = username; 
                Password = password; 
            }

            public static DirectoryServer CreateInstance(String server, String username, String password)
            {
                return new DirectoryServer(server, username, password);
            }
	    #endregion

        #region [Properties]
	        public bool IsLocalServer { get { return Server == null; } }
	        /// <summary>
	        /// When true, LDAPItem.Entry ignores Password even if one was given.
	        /// </summary>
	        public bool UseIntegratedAuthentication { get { return Username == null || Username.Length == 0; } }
	    #endregion

        #region [Members]
	        public readonly String Server;
	        public readonly String Username, Password;
	    #endregion
    }
}
