/*
 * Represents one directory entry, identified by a DirectoryServer and a distinguished name, and
 * reads the entry's name and schema class when constructed. The constructors either take the
 * server and DN separately or split an LDAP path with ParsePath. Either way, the Entry property
 * builds a DirectoryEntry from Path and the server's credentials on first use and caches it. Name
 * and SchemaClassName are read through Entry inside the constructors, so Server and
 * DistinguishedName must be assigned before them, and constructing an item reads from the
 * directory.
 */
namespace WelmeVio.SupportedApplications
{
    using System;
    using System.DirectoryServices;

    [Serializable]
    public class LDAPItem
    {
        #region [Constructors]
            public LDAPItem(DirectoryServer server, String distinguishedName)
            {
                // Must precede the reads of Entry below, since Entry builds its path from Server
                // and DistinguishedName.
                Server = server;
                DistinguishedName = distinguishedName;
                Name = Entry.Name;
                SchemaClassName = Entry.SchemaClassName;
            }
            public LDAPItem(String server, String distinguishedName)
                : this(new DirectoryServer(server), distinguishedName)
            {
            }
            public LDAPItem(String server, String username, String password, String distinguishedName)
                : this(new DirectoryServer(server, username, password), distinguishedName)
            {
            }
            /// <summary>
            /// Passes null credentials, so the DirectoryServer built below uses no explicit
            /// credentials.
            /// </summary>
            public LDAPItem(String path)
                : this(path, null, null)
            {
            }
            public LDAPItem(String path, String username, String password)
            {
                String server, distinguishedName;
                ParsePath(path, out server, out distinguishedName);
                Server = SupportedApplications.DirectoryServer.CreateInstance(server, username, password);
                DistinguishedName = distinguishedName;
                Name = Entry.Name;
                SchemaClassName = Entry.SchemaClassName;
            }
            /// <summary>
            /// An item without a value: no server, DN, name or class, and no entry is bound.
            /// </summary>
            protected LDAPItem()
            {
            }
	    #endregion

        #region [Members]
	        public readonly String Name;
	        public readonly String SchemaClassName;
	        public readonly String DistinguishedName;
	        public readonly DirectoryServer Server;
	        /// <summary>
	        /// Filled lazily by Entry, so it is the only field not set in a constructor.
	        /// </summary>
	        private DirectoryEntry entry;
	    #endregion

        #region [Properties]
		    public String Path
		    {
			    get
			    {
                    String retval = "LDAP://";
                    if (!Server.IsLocalServer)
                    {
                        retval += Server.Server + "/";
                    }
                    retval += DistinguishedName;
				    return retval;
			    }
		    }
		    public DirectoryEntry Entry
		    {
			    get
			    {
				    // Built once per item; every later read returns the same DirectoryEntry
				    // instance.
				    if (entry == null)
				    {
					    try
					    {
						    // A null or empty user name selects the constructor without
						    // credentials, so the process's own security context is used for the
						    // bind.
						    if (Server.UseIntegratedAuthentication)
						    {
							    entry = new DirectoryEntry(Path);
						    }
						    else
						    {
							    entry = new DirectoryEntry(Path, Server.Username, Server.Password);
						    }
					    }
					    catch (Exception ex)
					    {
						    throw ex;
                        }
				    }
				    return entry;
			    }
		    }
	    #endregion

        #region [Static Methods]
            /// <summary>
            /// Strips everything up to and including "://" when present, then splits at the first
            /// remaining slash: the text before it is the server and the text after it is the DN.
            /// With no slash, the server stays null and the whole remainder is the DN.
            /// </summary>
            private static void ParsePath(String ldapPath, out String server, out String distinguishedName)
            {
                server = null;
                distinguishedName = null;

                // Copy to work with an instance value in case of used of repeated calls
                String path = String.Copy(ldapPath);

                int index = path.IndexOf("://");
                if (index != -1)
                {
                    path = path.Substring(index + 3);
                }

                // Only the first slash splits, so "dc1/a/b" yields server "dc1" and DN "a/b".
                index = path.IndexOf("/");
                if(index == -1)
                {
                    // LDAPPath starts with DistinguishedName
                    distinguishedName = path;
                }
                else
                {
                    // LDAPPath starts with server name
                    server = path.Substring(0, index);
                    distinguishedName = path.Substring(index + 1);
                }
            }
	    #endregion

        #region [Protected Methods]
            protected LDAPItem[] Search(String filter, String[] properties, SearchScope searchScope)
            {
                return null;
            }
	    #endregion
    }
}
