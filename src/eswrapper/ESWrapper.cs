/*
 * Wraps Exchange Web Services mailbox access behind a tree-and-list browsing API. It finds an
 * Exchange server and mailbox connection settings through Active Directory, opens connections
 * through ESMailboxManager, and hands out small numeric ObjIds for servers, mailboxes, folders and
 * items. Each id is cached in idTable, keyed by the Exchange id string; that entry records the
 * numeric id, the parent id and the root mailbox id, and the root id selects the connection in
 * mapIdMailbox. Callers must connect first, because every later browse, preview, create, delete or
 * rename call resolves its ObjId through those two maps, and most of them return null, false or
 * zero when the lookup fails. Folder and item lists can be streamed through events instead of
 * returned, and cached counts are adjusted after local changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AsyncClient;
using AsyncClient.DataTypes;
using System.DirectoryServices;

using eswrapper.ExchangeWebServices;
using eswrapper.LZFU;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using System.IO;
using eswrapper.xmlparser;
using System.Xml;

using System.Security.Principal;
using System.Net.NetworkInformation;
using eswrapper;
using System.DirectoryServices.ActiveDirectory;


namespace eswrapper
{
    /// <summary>
    /// Contract used by the calling layer: locate servers and mailbox connection settings, connect,
    /// then browse, preview and edit mailbox content addressed by the ObjId values that earlier
    /// calls returned.
    /// </summary>
    public interface iESWrapper
    {
        /// <summary>
        /// Returns the fully qualified name of an Exchange server found in Active Directory, or
        /// null when the directory lists none.
        /// </summary>
        string GetCAS();
        /// <summary>
        /// Builds connection parameters from the raw values and returns the expert diagnostics text
        /// for them.
        /// </summary>
        string GetDiagnosticsForExpert(string domain, string username, string password, string smtp, bool bDefaultCredential = false);

        /// <summary>
        /// Resolves a mailbox GUID, or the literal "PublicFolder", into connection parameters and
        /// can prove them by connecting; failures are reported through IsConnected rather than
        /// thrown.
        /// </summary>
        ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection, string username, string password);
        List<string> GetDiagnostics(ConnectionParameters pars);

        /// <summary>
        /// Both overloads return the server and mailbox root nodes, or null when the mailbox cannot
        /// be opened.
        /// </summary>
        ConnectionNodes ConnectToMailbox(ConnectionParameters connect);
        ConnectionNodes ConnectToMailbox(
                                string domain,
                                string username,
                                string password,
                                string smtp,
                                bool bDefaultCredentials = false,
                                bool bIsPublicFolder = false);



        /// <summary>
        /// Get subblock of node
        /// </summary>
        List<NodeInfo> GetSubLayer(ObjId obj);

        /// <summary>
        /// Get attachments for the item
        /// </summary>
        DataInfo GetDataItem(ObjId obj);


        /// <summary>
        /// Get info for the tree node or dashboard item
        /// </summary>
        DataInfo GetDataNode(ObjId obj);
        /// <summary>
        /// True only when the object is known and its mailbox connection judges the XML to be from
        /// the same mailbox.
        /// </summary>
        bool IsOriginal(ObjId id, string inXML);
        /// <summary>
        /// With bExportToOriginal the item goes into a folder path rebuilt from the XML instead of
        /// objFolder, and no ObjId is returned for it.
        /// </summary>
        ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSID = false, bool bExportToOriginal = false);
        /// <summary>
        /// Recreates in the mailbox the folder path described by the XML, without creating an item.
        /// </summary>
        void CreateFolderOriginal(ObjId objMailbox, string inXML);
        /// <summary>
        /// The icon chooses the folder class of the new folder; see GetFolderTypeByID.
        /// </summary>
        NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconID = IconID.MessageFolder);
        /// <summary>
        /// Both delete methods also lower the cached count of the parent folder on success.
        /// </summary>
        bool DeleteItem(ObjId objItem);
        bool DeleteFolder(ObjId objFolder);

        /// <summary>
        /// Get folder child count
        /// </summary>
        int GetSubCnt(ObjId obj);

        /// <summary>
        /// Find all items in the node
        /// </summary>
        List<ItemInfo> GetItems(ObjId obj);

        /// <summary>
        /// Get child count of items in the node
        /// </summary>
        int GetItemsCnt(ObjId obj);

        /// <summary>
        /// Get folder create event
        /// </summary>
        event ESWrapper.FolderCreateDelegate OnFolderCreate;

        /// <summary>
        /// Controls whether GetSubLayer keeps folders that ESMailboxManager classifies as system
        /// folders.
        /// </summary>
        void SetShowSystemFolders(bool bShow);

        /// <summary>
        /// Get folder info
        /// </summary>
        event ESWrapper.FolderDelegate OnGetNode;

        /// <summary>
        /// Get item info
        /// </summary>
        event ESWrapper.ItemDelegate OnGetItem;

        /// <summary>
        /// On success the cached display name is updated too, so later GetDataNode summaries show
        /// the new name.
        /// </summary>
        bool RenameFolder(ObjId objFolder, string newName);

        /// <summary>
        /// Creation Item Xml by ObjId
        /// </summary>
        string CreateItemXml(ObjId objItem);
        /// <summary>
        /// Chooses whether item dates in list columns and property tables are converted to local
        /// time.
        /// </summary>
        void SetLocalTimeZone(bool flag);
        void SetIsThrowMailboxMismatchExceptionFlag(bool flag);
        /// <summary>
        /// Redirects the log; returns false instead of throwing when the path is rejected.
        /// </summary>
        bool InitLog(String path);
    }

    /// <summary>
    /// One instance owns all connections and the shared id cache, so the ObjIds it returns mean
    /// nothing to another instance.
    /// </summary>
    public class ESWrapper : iESWrapper
    {

        /// <summary>
        /// Capacity hint for the column list built by FillDataItemInfo.
        /// </summary>
        private const int FLDCNT = 7;

        /// <summary>
        /// Guards idTable updates that change cached counts; wherever both locks are held, this one
        /// is taken before csIdCount, and new code must keep that order to avoid deadlock.
        /// </summary>
        private object csIdTableLock;
        /// <summary>
        /// Guards increments of idCount together with the map insertions that use the new id, so no
        /// two objects receive the same number.
        /// </summary>
        private object csIdCount;
        /// <summary>
        /// Cache of every known server-side object, keyed by its Exchange id string; each entry
        /// carries the numeric ObjId with parent and root mailbox ids, the display name and cached
        /// item and folder counts.
        /// </summary>
        private Dictionary<string, EntityInfo> idTable;
        /// <summary>
        /// Server id per domain name, so a second mailbox on the same domain reuses one server id.
        /// </summary>
        private Dictionary<string, ulong> mapIdServer;
        /// <summary>
        /// Mailbox connection per mailbox id; an entity's RootId is the key used here.
        /// </summary>
        private Dictionary<ulong, ESMailboxManager> mapIdMailbox;
        /// <summary>
        /// Maps the key built by GetEmailAddress to the Exchange id of that mailbox's connection
        /// folder, which is also the mailbox's key in idTable.
        /// </summary>
        private Dictionary<string, string> mapNameMailboxId;
        /// <summary>
        /// GUID string to mailbox id, read only by GetMailboxByGuid.
        /// </summary>
        private Dictionary<string, ulong> mapGuidMailboxId;

        /// <summary>
        /// Event payload carrying the tree node built for a folder that appeared in a mailbox.
        /// </summary>
        public class FolderCreateEventArgs : EventArgs
        {
            /// <summary>
            /// Fully built node: id, parent, root, icon and name are already set by
            /// FolderCreationEvent.
            /// </summary>
            public readonly NodeInfo Node;
            public FolderCreateEventArgs(NodeInfo node) { Node = node; }
        }




        // Define the event handler delegate.
        public delegate QueryState FolderDelegate(NodeInfo item);
        /// <summary>
        /// Handlers receive each item built by GetItems; the QueryState they return is discarded by
        /// the calls in this class.
        /// </summary>
        public delegate QueryState ItemDelegate(ItemInfo item);

        /// <summary>
        /// Raised from FolderCreationEvent with this wrapper as sender.
        /// </summary>
        public delegate void FolderCreateDelegate(object sender, FolderCreateEventArgs args);

        // Define the events.
        public event FolderDelegate OnGetNode;
        /// <summary>
        /// When subscribed, GetItems hands every item here instead of adding it to the list it
        /// returns.
        /// </summary>
        public event ItemDelegate OnGetItem;
        /// <summary>
        /// Raised only while a handler is attached; without one, folder creations reported by a
        /// mailbox are not cached either.
        /// </summary>
        public event FolderCreateDelegate OnFolderCreate;



        /// <summary>
        /// Starts with empty caches and the counter at zero, so the first id handed out is 1 and 0
        /// stays free as the parent id of server nodes.
        /// </summary>
        public ESWrapper()
        {
            idTable = new Dictionary<string, EntityInfo>();
            mapIdMailbox = new Dictionary<ulong, ESMailboxManager>();
            mapNameMailboxId = new Dictionary<string, string>();
            mapGuidMailboxId = new Dictionary<string, ulong>();
            mapIdServer = new Dictionary<string, ulong>();
            idCount = 0;
            isLocalTimeZone = true;
            bShowSystemFolders = false;
            
            csIdTableLock = new object();
            csIdCount = new object();
            // Logs go to the user temp folder until InitLog picks another path.
            Logger.SetPath(Path.GetTempPath());
        }

        #region PublicFunciton

        public void SetShowSystemFolders(bool bShow)
        {
            // Read on each GetSubLayer call, so a change applies from the next folder listing on.
            bShowSystemFolders = bShow;
        }

        public void SetIsThrowMailboxMismatchExceptionFlag(bool flag)
        {
            // Forwarded as a static call on ESMailboxManager rather than to any single connection
            // held here.
            ESMailboxManager.SetIsThrowMailboxMismatchExceptionFlag(flag);
        }

        /// <summary>
        /// Any exception from the logger is swallowed and reported as false.
        /// </summary>
        public bool InitLog(String path)
        {
            try
            {
                Logger.SetPath(path);
            }
                      catch( Exception )
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Parses the XML as Exchange 2013 item data only to read the mailbox GUID it carries; no
        /// connection is needed.
        /// </summary>
        public static string GetGuidFromXml(string inXML)
        {
            XmlItemParser parser = new XmlItemParser(inXML, null, ExchangeVersionType.Exchange2013);
            return parser.GetMailboxGUID();
        }
        /// <summary>
        /// Searches the directory for Exchange server objects and returns the first match as a host
        /// name plus the local DNS domain.
        /// </summary>
        public string GetCAS()
        {
            string RES = null;
            try
            {
                // The configuration naming context is the search base, searched over its whole
                // subtree.
                string adString = ESWUtils.GetDirectoryEntry("configurationNamingContext").Path.ToString();
                DirectorySearcher _search = new DirectorySearcher(adString);
                _search.SearchRoot = new DirectoryEntry(adString);
                // Matches Exchange server objects whose role attribute either equals one value
                // exactly or, through the LDAP bitwise-AND matching rule, has a given bit set.
                string filter = "(&(objectCategory=msExchExchangeServer)(|(msExchCurrentServerRoles=16385)(msExchCurrentServerRoles:1.2.840.113556.1.4.803:=4)))";
                _search.Filter = filter;
                _search.SearchScope = SearchScope.Subtree;
                // Only the cn attribute is loaded, since only the server name is used.
                _search.PropertiesToLoad.Add("cn");
                SearchResultCollection results = _search.FindAll();

                // An empty search is not an error: it is logged and null is returned, and callers
                // then fall back to another domain source.
                if (results.Count == 0)
                {
                    Logger.WriteLine("Can not to find CAS in AD");
                    return null;
                }

                Logger.WriteLine( "CAS Count: " + results.Count.ToString());
                // Only logs each server found; the value left in RES by the loop is overwritten
                // below.
                foreach (SearchResult server in results)
                {
                    RES = server.Properties["cn"][0].ToString();
                    Logger.WriteLine("CAS entry: " + RES);
                }

                // The first result wins; its cn is a short name, so the local machine's DNS domain
                // is appended, e.g. cn "SRV" with domain "corp.example" gives "SRV.corp.example".
                RES = results[0].Properties["cn"][0].ToString();
                Logger.WriteLine("CAS: " + RES);
                RES += "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;
                Logger.WriteLine("CAS FQDN: " + RES);
            }
            catch (Exception e)
            {
                // Directory or network failures surface as EswADException with the cause attached,
                // so callers can tell them from EWS errors.
                throw new EswADException("!!!AD problems with CAS", e);
            }

            return RES;
        }

        /// <summary>
        /// Fills connection parameters for the mailbox with the given GUID by looking the user up
        /// in Active Directory, choosing credentials, impersonation and host, then optionally
        /// connecting once to check them.
        /// </summary>
        public ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, 
                                                                            bool bCheckConnection = true,
                                                                            string username = null, string password = null)
        {
            // Returned even after a failure, partly filled, with IsConnected cleared by the catch
            // blocks.
            ConnectionParameters res = new ConnectionParameters();
            try
            {
                Logger.WriteLine("*ConnectionParametersByMailboxGuid*");
                Logger.WriteLine("GUID: " + guid);

                // The literal "PublicFolder" skips the directory search and validation entirely.
                if (guid == "PublicFolder")
                {
                    return GetConnectionParametersForPublicFolder();
                }

                // Parses only to validate; a malformed GUID throws here and ends in the catch
                // blocks, giving IsConnected false.
                new Guid(guid);

                // Explicit credentials are used only when both parts are non-empty; otherwise the
                // current Windows account connects.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    res.username = username;
                    res.password = password;
                    Logger.WriteLine("connecting username: " + res.username);
                    res.bUseDefaultCredentials = false;
                }
                else
                {
                    res.bUseDefaultCredentials = true;
                }
                // Impersonation is assumed on by default and turned off below when the mailbox
                // belongs to the current account.
                res.bUseImpersonation = true;

                res.guid = guid;
                // Placeholder kept until the directory lookup supplies the real address.
                res.smtp = "unknown";

                string adString = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
                Logger.WriteLine("aDE: " + adString);
                DirectorySearcher _search = new DirectorySearcher(adString);
                // The GUID is converted by ESWUtils into the form the directory filter expects for
                // msExchMailboxGuid.
                string filter = "(&(objectClass=user)(msExchMailboxGuid="+ESWUtils.GetADGuidString(guid)+"))";
                _search.Filter = filter;
                _search.SearchScope = SearchScope.Subtree;

                _search.PropertiesToLoad.Add("mail");
                _search.PropertiesToLoad.Add("displayname");
                _search.PropertiesToLoad.Add("samaccountname");
                _search.PropertiesToLoad.Add("msExchRecipientTypeDetails");

                SearchResult result = _search.FindOne();
                // No matching user ends as IsConnected false through the catch blocks, not as a
                // thrown exception.
                if (result == null)
                {
                    throw new EswFindMailboxException("Can not find mailbox in AD");
                }
                
                // Each of these indexes the first value; a user without the attribute throws and
                // is reported like any other failure.
                string recType = result.Properties["msExchRecipientTypeDetails"][0].ToString();
                res.mbUsername = result.Properties["samaccountname"][0].ToString();
                res.smtp = result.Properties["mail"][0].ToString();

                Logger.WriteLine("msExchRecipientTypeDetails = " + recType);
                // Any recipient type other than the string "1" is treated as a public folder
                // mailbox, and the public folder parameters replace everything gathered so far.
                if (recType != Convert.ToString(1))
                {
                    Logger.WriteLine("Current Mailbox is PublicFolder mailbox");
                    return GetConnectionParametersForPublicFolder();
                }

                // The Exchange server found in the directory is preferred as the connection host.
                string cas = GetCAS();
                if (!string.IsNullOrEmpty(cas))
                {
                    res.domain = cas;
                }
                else
                {
                    // Without a server name the mail domain is used: for "name@d" the text after
                    // '@' gives "d"; with no '@', IndexOf gives -1 and the whole address is kept.
                    res.domain = res.smtp.Substring(res.smtp.IndexOf("@") + 1);
                }
                Logger.WriteLine("username: " + res.mbUsername);
				Logger.WriteLine("address: " + res.smtp);
				Logger.WriteLine("domain: " + res.domain);
                Logger.WriteLine(string.Format("user: {0}; curUser: {1}", res.username, ESWUtils.GetCurrentUsername()));
                // Opening one's own mailbox needs no impersonation, so
                // ConnectToMailbox(ConnectionParameters) will then pass a null smtp.
                if( res.mbUsername == ESWUtils.GetCurrentUsername() )
                {
                    res.bUseImpersonation = false;
                }
             
                // The check performs a full connection, so it also fills the caches and registers
                // the mailbox in this wrapper.
                if (bCheckConnection)
                {
                    if( ConnectToMailbox(res) == null )
                    {
                        throw new EswException("Unable to connect to mailbox");
                    }
                }
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                // Every failure, including a bad GUID, a missing user or a failed connection
                // check, ends here: the partly filled parameters come back with IsConnected false
                // instead of an exception.
                res.IsConnected = false;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                res.IsConnected = false;
            }
            return res;
        }

        public List<string> GetDiagnostics(ConnectionParameters pars)
        {
            // Diagnostics receives this wrapper so its checks can call back into it.
            return Diagnostics.GetDiagnostics(pars, this);
        }

        public string GetDiagnosticsForExpert(string domain, string username, string password, string smtp, bool bDefaultCredential = false)
        {
            // The raw values are wrapped into parameters so both overloads share one diagnostics
            // path.
            ConnectionParameters pars = new ConnectionParameters(domain, username, password, smtp, bDefaultCredential);
            return Diagnostics.GetDiagnosticsForExpert(pars, this);
        }
        
        public string GetDiagnosticsForExpert(ConnectionParameters pars)
        {
            return Diagnostics.GetDiagnosticsForExpert(pars, this);
        }



        

        /// <summary>
        /// Passes the SMTP address only when impersonation is wanted; a null smtp later means the
        /// connecting account opens its own mailbox.
        /// </summary>
        public ConnectionNodes ConnectToMailbox(ConnectionParameters connect)
        {
            return ConnectToMailbox(connect.domain, connect.username, connect.password, 
                                    connect.bUseImpersonation ? connect.smtp : null,
                                    connect.bUseDefaultCredentials, connect.IsPublicFolder);
        }

        /// <summary>
        /// Resolves the domain to addresses and connects through one of them; with several
        /// candidates it probes port 443 first and tries them in order until one yields nodes.
        /// </summary>
        public ConnectionNodes ConnectToMailbox(
                                                string domain,
                                                string username,
                                                string password,
                                                string smtp,
                                                bool bDefaultCredential = false,
                                                bool bIsPublicFolder = false)
        {
            // Also normalises username: a "@suffix" is dropped and a "DOMAIN\" prefix is used to
            // pick the addresses and then removed.
            List<string> ipList = GetDomainIPList( domain, bDefaultCredential, ref username );

            // With one or two addresses the first is used directly, without probing or failover;
            // e.g. two addresses means only ipList[0] is tried and its result or exception is
            // final.
            if (ipList.Count < 3 && ipList.Count != 0)
            {
                return ConnectToMailbox(domain, ipList[0], username, password, smtp, bDefaultCredential, bIsPublicFolder);
            }
            else
            {
                // Reached with zero or at least three addresses; zero means the loop below never
                // runs.
                ConnectionNodes node = null;
                bool bTestConnection = false;
                // Default error raised when no address produces a connection; a failed port probe
                // replaces it with that failure.
                Exception eCheckPort = new EswException("@@ESDiagnostics/DomainNameError@@");
                foreach (string ip in ipList)
                {
                    try
                    {
                        // Only addresses answering on port 443 are tried; a probe exception counts
                        // as a closed port.
                        bTestConnection = Diagnostics.Check443Port(ip);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteError(e);
                        eCheckPort = e;
                        bTestConnection = false;
                    }

                    // A connection attempt that throws escapes the loop at once, so later
                    // addresses are not tried in that case.
                    if (bTestConnection)
                    {
                        node = ConnectToMailbox(domain, ip, username, password, smtp, bDefaultCredential, bIsPublicFolder);
                    }
                    
                    // The first address giving nodes ends the search; a null result moves on to
                    // the next one.
                    if (node != null)
                    {
                        break;
                    }
                    else
                    {
                        Logger.WriteLine("[WARNING] Could not connect to IP: " + ip);
                    }
                }

                // eCheckPort is never null here, so no connection always means an exception rather
                // than a null return, e.g. an empty list throws the domain name error.
                if (node == null && eCheckPort != null)
                {
                    throw eCheckPort;
                }

                return node;
            }
        }

        /// <summary>
        /// Connect to user mailbox
        /// </summary>
        ///
        /// <param name="domain">domain for user</param>
        /// <param name="username">user name</param>
        /// <param name="password">connection password</param>
        /// <param name="smtp">user email address</param>
        ///
        /// <returns>Connection root node</returns>

        private ConnectionNodes ConnectToMailbox(string domain,
                                                    string domainIP,
                                                    string username,
                                                    string password,
                                                    string smtp,
                                                    bool bDefaultCredential = false,
                                                    bool bIsPubliFolder = false)
        {
            // Builds the server and mailbox tree nodes for one connection, creating or refreshing
            // the ESMailboxManager and the id cache on the way.
            try
            {
                Logger.WriteLine( "ConnectToMailbox() >>");
                Logger.WriteLine( string.Format( "Domain: {0}\r\nDomainIP: {1}\r\nUsername: {2}\r\nSMTP: {3}\r\nIsDefaultCredential: {4}",
                                                    domain, domainIP, username, smtp, bDefaultCredential ? "true" : "false" ));


                // Correct username or impersonate
                string userName = GetUserName(username, bDefaultCredential, ref smtp);

                // Fill special info for mailbox
                string email = GetEmailAddress(userName, smtp, domainIP, bIsPubliFolder);
                // The display name uses the domain while the cache key above uses domainIP, so the
                // same mailbox reached through another address gets its own key and ids.
                string mailboxname = GetMailboxName(userName, smtp, domain, bIsPubliFolder);

                // vars for  create mailbox node
                ESMailboxManager mailbox = null;
                // Filled in after the cache is prepared, once the ids of both nodes are known.
                NodeInfo mailboxNode = new NodeInfo();

                NodeInfo serverNode = new NodeInfo();
                ObjId serverObjId = null;

                EntityInfo entity = new EntityInfo();

                // Zero until found in or added to mapIdServer below.
                ulong idServer = 0;

                Logger.WriteLine(string.Format("Connecting to: {0}", email));
                Logger.WriteLine(string.Format("ConnectToMailbox: domain - {0}; name - {1}; smtp - {2}", domainIP, userName, smtp));

                // Add value to server map
                if (!mapIdServer.TryGetValue(domain, out idServer))
                {
                    // new value
                    lock (csIdCount)
                    {
                        // Pre-increment under the counter lock keeps server ids in the same
                        // sequence as every other id, so no server and mailbox share a number.
                        idServer = ++idCount;
                        mapIdServer.Add(domain, idServer);
                    }
                }

                string mailboxId;
                // A known key means this mailbox was opened before and its ids should stay the
                // same; an unknown key creates a new mailbox entry.
                if (!mapNameMailboxId.TryGetValue(email, out mailboxId))
                {
                    // new mailbox
                    Logger.WriteLine("Creating new connection...");
                    // Construction connects; failure is reported through IsConnected and gives a
                    // null result, not an exception.
                    mailbox = new ESMailboxManager(domainIP, domain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);
                    if (!mailbox.IsConnected())
                    {
                        return null;
                    }

                    // The connection folder's Exchange id becomes the mailbox's key in idTable;
                    // without it there is no way to address the mailbox later.
                    string publicID = mailbox.GetConnectionFolderId();
                    if (publicID == null)
                    {
                        return null;
                    }
                    
                    // write data
                    lock (csIdCount)
                    {
                        // The mailbox id is both the key of the connection and the RootId every
                        // entity under this mailbox will carry.
                        mapIdMailbox.Add(++idCount, mailbox);
                        mapNameMailboxId.Add(email, publicID);
                        // Stored with id and root equal to the mailbox id and parent equal to the
                        // server id; e.g. a first connection gets server id 1 and mailbox id 2,
                        // cached as {Id 2, Parent 1, Root 2} with mapIdMailbox[2] set.
                        serverObjId = AddObjectToIdTable(idCount, idServer, idCount, publicID, mailbox.GetEmailAddress());
                    }

                    // Add folder creation event handler
                    mailbox.OnFolderCreateInMailbox += FolderCreationEvent;
                    // Folder creations reported by the mailbox are then turned into OnFolderCreate
                    // events with cached ids.
                    Logger.WriteLine("New connection created");
                }
                else
                {
                    // old mailbox

                    mailbox = new ESMailboxManager(domainIP, domain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);

                    // A reconnect builds a fresh manager as well, so credentials given now replace
                    // the old connection once it succeeds.
                    if (!mailbox.IsConnected())
                    {
                        return null;
                    }
                    // Checked only for success; the cached key from the first connection keeps
                    // being used.
                    String td = mailbox.GetConnectionFolderId();
                    if (td == null)
                        return (null);

                    Logger.WriteLine("Reconnecting to mailbox");
                    // Swaps the new manager into mapIdMailbox under the existing mailbox id, so
                    // ObjIds handed out earlier keep working with it.
                    SetMailboxByObjId( mailboxId, mailbox );
                    // Reads back the cached mailbox entity so both nodes reuse the ids from the
                    // first connection.
                    GetInfoByObjId(mailboxId, ref mailbox, ref entity);
                    serverObjId = entity.ID;
                    // The mailbox entity's parent is the server, so the original server id is
                    // recovered from it.
                    idServer = serverObjId.Parent.Id;
                }

                // Id 0 is never handed out by the counter, so it marks "no parent" for the server
                // node.
                ObjId emptyObjId = new ObjId();
                emptyObjId.Id = 0LU;
                emptyObjId.RootId = 0LU;

                // Id and root are both the server id; GetDataNode uses Id equal to RootId to tell
                // server and mailbox from folders.
                ObjId srvObjId = new ObjId();
                srvObjId.Id = idServer;
                srvObjId.RootId = idServer;
                // The server node carries the mailbox's Exchange id, so its idTable lookup finds
                // the mailbox entity; GetDataNode tells the two apart by the server node's zero
                // parent id.
                srvObjId.EWSid = serverObjId.EWSid;

                serverNode.Description.DataState = DataState.Idle;
                serverNode.Description.obj_id = srvObjId;
                serverNode.Description.Parent = emptyObjId;
                serverNode.Description.RootId = idServer;
                serverNode.Description.Alias = "Server";
                serverNode.CountType = SubView.ChildCount;
                serverNode.ListMode = ListMode.List;
                serverNode.IconId = (int)IconID.Server;
                serverNode.Type = NodeType.Server;
                serverNode.Name = domain;
                // Retypes the ObjId returned for the mailbox entity, which is the one placed in
                // the mailbox node below.
                serverObjId.Type = NodeType.Mailbox;

                mailboxNode.Description.DataState = DataState.Idle;
                mailboxNode.Description.obj_id = serverObjId;
                mailboxNode.Description.Parent = srvObjId;
                mailboxNode.Description.RootId = serverObjId.Id;
                // Folder and item ids below this node will carry this value as their root.
                mailboxNode.Description.base_id.Id = serverObjId.Id;
                mailboxNode.Description.Alias = "Mailbox";
                mailboxNode.CountType = SubView.ChildCount;
                mailboxNode.ListMode = ListMode.List;
                mailboxNode.IconId = (int)IconID.Mailbox;
                mailboxNode.Type = NodeType.Mailbox;
              
                // No smtp means the account opens its own mailbox, so the server is asked for the
                // real primary address instead of the composed user@domain name.
                if (string.IsNullOrEmpty(smtp))
                {
                    string primarySMTP = mailbox.GetPrimarySMTP();
                    if (bIsPubliFolder && !string.IsNullOrEmpty(primarySMTP))
                    {
                        primarySMTP += " (PF)";
                    }

                    // Falls back to the composed name when the server gives no primary address; a
                    // public folder name gets the " (PF)" suffix either way.
                    mailboxNode.Name = string.IsNullOrEmpty(primarySMTP) ? mailboxname : primarySMTP;
                }
                else
                {
                    mailboxNode.Name = mailboxname;
                }

                // The pair is the only result; later calls address the mailbox through the ObjIds
                // inside these nodes.
                return new ConnectionNodes(serverNode, mailboxNode);
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                // Non-wrapper exceptions are wrapped so callers need to handle only EswException;
                // the original is kept as the inner exception.
                throw new EswException(e.Message, e);
            }
        }

        /// <summary>
        /// Pairs caption tokens with folder icons; each icon listed here has its own case in
        /// GetFolderTypeByID, so none of them falls back to the default folder class.
        /// </summary>
        public static List<FolderTypeIcon> GetFoldersTypeIcon()
        {
            return new List<FolderTypeIcon>
            {
                new FolderTypeIcon("@@MailAndPostText@@", IconID.MessageFolder),
                new FolderTypeIcon("@@CalendarText@@", IconID.CalendarFolder),
                new FolderTypeIcon("@@ContactText@@", IconID.ContactFolder),
                new FolderTypeIcon("@@NoteText@@", IconID.NotesFolder),
                new FolderTypeIcon("@@TaskText@@", IconID.TaskFolder),
                new FolderTypeIcon("@@JournalText@@", IconID.JournalFolder)               
            };
        }

        /// <summary>
        /// Get subblock of node
        /// </summary>
        /// <param name="obj">Bloc for getting subBLock</param>
        /// <returns>subBlock</returns>
        public List<NodeInfo> GetSubLayer(ObjId obj)
        {
            // Lists the child folders of a node, giving each a stable ObjId from the cache, and
            // either streams the nodes to OnGetNode or returns them.
            try
            {
                EntityInfo entity = new EntityInfo();

                ESMailboxManager mailbox = null;
                string folderID = null;

                // Check for get Exchange folder by ObjID
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    // Unknown ids give null rather than an empty list, so callers can tell "not
                    // found" from "no children".
                    return null;
                }
                // The cached Exchange id is used, not obj.EWSid, so all server calls go through
                // what the cache recorded.
                folderID = entity.ID.EWSid;

                // Get list of subfolder
                List<BaseFolderType> folders = mailbox.GetSubFoldersList(folderID);
                // A null folder list from the mailbox is passed on as null.
                if (folders == null)
                {
                    return null;
                }
                // Only for the mailbox root itself is the public folder root, when the mailbox can
                // supply it, appended as an extra child.
                if( obj.Id == entity.ID.RootId )
                {
                    BaseFolderType folder = null;
                    if( mailbox.TryToGetPublicFolder( ref folder ) )
                    {
                        folders.Add(folder);
                    }
                }

                List<NodeInfo> nodes = new List<NodeInfo>(folders.Count);
                List<EntityInfo> entities = new List<EntityInfo>(folders.Count);

                // Children take their parent and root ids from the caller's ObjId, which therefore
                // must be the node this call was made for.
                ObjId objId = null;
                
                foreach (BaseFolderType folder in folders)
                {
                    // System folders are dropped before any id is assigned, so they never enter
                    // the cache while hidden.
                    if (!bShowSystemFolders && ESMailboxManager.IsSystemFolder(folder))
                    {
                        Logger.WriteLine( string.Format( "Skip system folder \"{0}\" type \"{1}\" ", folder.DisplayName, folder.FolderClass ));
                        continue;
                    }

                    entity = new EntityInfo();
                    ESMailboxManager folderMailbox = null;
                    // A folder seen before keeps its old ObjId, so tree nodes stay stable across
                    // repeated listings.
                    if (!GetInfoByObjId(folder.FolderId.Id, ref folderMailbox, ref entity))
                    {                        
                        lock (csIdCount)
                        {
                            // A new folder gets the next id; counts the server did not report are
                            // stored as -1, which GetItemsCnt treats as unknown.
                            idCount++;
                            // Fill the cache
                            entity = new EntityInfo(idCount, obj.Id, obj.RootId, folder.FolderId.Id, folder.DisplayName,
                                folder.TotalCountSpecified ? folder.TotalCount : -1,
                                folder.ChildFolderCountSpecified ? folder.ChildFolderCount : -1);
                        }
                    }
                    else
                    {
                        // Known folders only get their counts refreshed from this listing.
                        entity.itemCnt = folder.TotalCountSpecified ? folder.TotalCount : -1;
                        entity.folderCnt = folder.ChildFolderCountSpecified ? folder.ChildFolderCount : -1;
                    }
                    objId = entity.ID;
                    objId.Type = NodeType.Folder;
                    // Entities are collected first and cached after the loop, so the mailbox can
                    // fix up their folder counts before they are stored.
                    entities.Add(entity);

                    NodeInfo node = new NodeInfo();
                    node.Description.DataState = DataState.Idle;
                    node.Description.obj_id = objId;
                    node.Description.Parent = obj;
                    node.Description.RootId = obj.RootId;
                    node.Description.Alias = "Folder";
                    node.CountType = SubView.Both;
                    node.ListMode = ListMode.Both;
                    node.IconId = (int)GetIconByType(folder.FolderClass);
                    node.Type = NodeType.Folder;
                    node.Name = folder.DisplayName;
                    node.Description.base_id.Id = obj.RootId;

                    // With a handler attached, nodes go only to the handler and the returned list
                    // stays empty.
                    if (OnGetNode != null)
                    {
                        OnGetNode(node);
                    }
                    else
                    {
                        nodes.Add(node);
                    }
                }
                // Lets the mailbox adjust child folder counts in the collected entities before
                // caching.
                mailbox.UpdateSubFoldersCnt(ref entities);
                // Both locks are taken in the same order as every other path in this class.
                lock (csIdTableLock)
                lock (csIdCount)
                {
                foreach (EntityInfo ent in entities)
                {
                    AddObjectToIdTable(ent);
                }
                }

                // Empty, not null, when every child was hidden or handed to OnGetNode.
                return nodes;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }

        /// <summary>
        /// Get folder child count
        /// </summary>
        /// <param name="obj">ObjId of folder</param>
        /// <returns>count of child folders</returns>
        public int GetSubCnt(ObjId obj)
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    return 0;
                }

                // The cached value, refreshed only by listings and local changes; it may be -1
                // when the server did not report a count.
                return entity.folderCnt;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }

        /// <summary>
        /// Find all items in the node
        /// </summary>
        /// <param name="obj">Folder ObjId</param>
        /// <returns>All items in the folder</returns>
        public List<ItemInfo> GetItems(ObjId obj)
        {
            // Returns every item of a folder, fetched in pages of 100, each with a cached ObjId
            // and preview columns; items go to OnGetItem instead when it is subscribed.
            List<ItemInfo> outItems = null;
            try
            {
                ESMailboxManager mailbox = null;
                string folderID = null;
                // Created before the lookup, so an empty list, not null, is returned when every
                // item went to OnGetItem.
                outItems = new List<ItemInfo>(100);
                EntityInfo entity = new EntityInfo();
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    return null;
                }
                folderID = entity.ID.EWSid;
                // Position of the next page in the folder's item list.
                int offset = 0;

                // The only exit is FindItems returning null; an exception from it ends the whole
                // call.
                while (true)
                {
                    // Requests up to 100 items starting at offset; e.g. 250 items are read at
                    // offsets 0, 100 and 200.
                    List<ItemType> items = mailbox.FindItems(folderID, 100, offset);

                    if (items == null)
                    {
                        break;
                    }

                    ObjId itemId = null;
                    foreach (ItemType item in items)
                    {
                        // Fill the cache
                        if (!GetInfoByObjId(item.ItemId.Id, ref mailbox, ref entity))
                        {
                            // new item
                            lock (csIdCount)
                            {
                                // New items are registered under the folder's id and root, with
                                // the subject as the cached name.
                                idCount++;
                                itemId = AddObjectToIdTable(idCount,
                                                                obj.Id, obj.RootId, item.ItemId.Id,
                                                                item.Subject);
                            }
                        }
                        else
                        {
                            // Items seen before keep their ObjId, so list entries stay stable
                            // between calls.
                            itemId = entity.ID;
                        }

                        ItemInfo itemInfo = new ItemInfo();
                        itemInfo.Description.Type = NodeType.Item;
                        itemInfo.Description.obj_id = itemId;
                        itemInfo.Description.Parent = obj;
                        itemInfo.Description.RootId = obj.RootId;
                        itemInfo.Description.Alias = GetAliasByType(item.ItemClass);
                        // Builds the list columns from the item returned by the search, without
                        // loading the full item.
                        itemInfo.Data = FillDataItemInfo(item, mailbox);
                        // Items without a subject still get a visible name.
                        itemInfo.Name = !string.IsNullOrEmpty(item.Subject) ? item.Subject : "No subject";

                        // With a handler attached, items go only to the handler.
                        if (OnGetItem != null)
                        {
                            OnGetItem(itemInfo);
                        }
                        else
                        {
                            outItems.Add(itemInfo);
                        }
                    }
                    // Advances by the number actually returned, so a short page moves the offset
                    // only as far as it read.
                    offset += items.Count;
                }
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }

            return outItems;
        }

        /// <summary>
        /// Uses the cached count, asking the server only when the cache holds a negative (unknown)
        /// value.
        /// </summary>
        public int GetItemsCnt(ObjId obj)
        {
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    return 0;
                }
                if( entity.itemCnt < 0 )
                {
                    // -1 is stored when a folder listing had no total count, so a real count must
                    // come from the mailbox.
                    return GetItemsCntHard( obj );
                }
                return entity.itemCnt;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }

        /// <summary>
        /// Get attachments for the item
        /// </summary>
        /// <param name="obj">Item ObjId</param>
        /// <returns></returns>
        public DataInfo GetDataItem(ObjId obj)
        {
            // Builds the preview of one item: an attachment view, one body view and a property
            // table, with TypeView collecting a flag for each view added.
            try
            {
                ESMailboxManager mailbox = null;
                string folderID = null;
                EntityInfo entity = new EntityInfo();

                List<AttachmentType> atts = null;
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    return null;
                }
                folderID = entity.ID.EWSid;
                // folderID here holds the item's own Exchange id; the full item, including body
                // and extended properties, is loaded from the server.
                ItemType item = mailbox.GetItem(folderID);

                if (item == null)
                {
                    return null;
                }

                DataInfo data = new DataInfo();
                // Starts with no view flags; each view added below ORs its own flag in.
                data.Description.TypeView = (int)ViewMode.None;
                data.Description.obj_id = entity.ID;
                data.Description.Parent = entity.ID.Parent;
                data.Description.RootId = entity.ID.RootId;
                data.Description.Alias = GetAliasByType(item.ItemClass);
                data.Description.DataState = DataState.Idle;

                // Attachments are loaded up front because the HTML body below also needs them to
                // rewrite image links.
                atts = mailbox.FindAttachments(item);
                // The attachment view is added whenever the item has an attachment list, even if
                // no contents could be loaded.
                if (item.Attachments != null)
                {
                    Data attControl = new Data();
                    attControl.Type = ViewMode.Attachments;
                    data.Description.TypeView |= (int)ViewMode.Attachments;
                    attControl.Caption =   "@@AttachmentsPreviewMsg@@";
                    if (atts != null)
                    {
                        foreach (AttachmentType att in atts)
                        {
                            AsyncClient.DataTypes.Full.FileInfo fileInfo = new AsyncClient.DataTypes.Full.FileInfo();
                            // 1 marks an item attachment and 0 a file attachment, from the bool's
                            // conversion.
                            fileInfo.AType = Convert.ToByte(att is ItemAttachmentType);
                            fileInfo.Icon = IconID.AttachFile;
                            fileInfo.Name = att.Name;
                            // Contents are fetched one attachment at a time, so items with many
                            // attachments make many server calls.
                            fileInfo.Body = mailbox.GetAttachmentContent(att);
                                
                            attControl.Files.Add(fileInfo);
                        }
                    }
                    data.Views.Add(attControl);
                }

                ///// Bodies
                if (item.Body != null)
                {
                    // Reads the two extended properties that decide whether the RTF body is shown
                    // instead of the text or HTML body.
                    ExtendedPropertyType rtfCompressed = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 4105);
                    ExtendedPropertyType sourceAen = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 3615);
                    // RTF is used only when both properties exist and the second parses as true;
                    // otherwise the text or HTML body is shown.
                    if (rtfCompressed != null && sourceAen != null && Convert.ToBoolean((string)sourceAen.Item))
                    {
                        // The property arrives base64 encoded; it is decoded, decompressed with
                        // LZFu and re-encoded as base64 for the view.
                        byte[] RTFC = Convert.FromBase64String((string)rtfCompressed.Item);
                        Data rtfData = new Data();
                        rtfData.StringValue = Convert.ToBase64String(LZFu.decode(RTFC));
                        rtfData.Type = ViewMode.Rtf;
                        rtfData.Caption =  "@@RtfBodyPreviewMsg@@";
                                                                                       
                        data.Description.TypeView |= (int)rtfData.Type;
                        data.Views.Add(rtfData);
                    }
                    else
                    {
                        Data bodyData = new Data();
                        // Text and HTML map to their view modes; any other body type maps to None.
                        bodyData.Type = GetViewModeByBodyType(item.Body.BodyType1);
                        // Every mode other than Text, None included, gets the HTML caption.
                        bodyData.Caption = (bodyData.Type == ViewMode.Text) ? "@@PlainTextPreviewMsg@@" : "@@HtmlBodyPreviewMsg@@";
                        // A body without a value adds no body view and no flag.
                        if (item.Body.Value != null)
                        {
                            // Image links in the body are rewritten using the attachments loaded
                            // above.
                            bodyData.StringValue = ESWUtils.ReplaceImgLinks(item.Body.Value, atts);
                            data.Description.TypeView |= (int)bodyData.Type;
                            data.Views.Add(bodyData);
                        }
                    }
                }

                // Add all fields 
                Data propertyData = new Data();
                // The property table is always added, so every preview has at least this view.
                propertyData.Type = ViewMode.Table;
                propertyData.Caption =  "@@PropertiesPreviewMsg@@"; 
                Table tableData = propertyData.Table;
                tableData.Columns.Add( "@@PropertyPreviewMsg@@");
                tableData.Columns.Add( "@@ValuePreviewMsg@@");
                
                // Rows come from GetAllProperties as name and value pairs.
                tableData.Data = GetAllProperties(item);                    // stringTable
                data.Description.TypeView |= (int)propertyData.Type;
                data.Views.Add(propertyData);
                return (data);
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }


        /// <summary>
        /// Get info for the tree node or dashboard item
        /// </summary>
        /// <param name="obj">ObjId of the item</param>
        /// <returns>Data for item or node</returns>
        public DataInfo GetDataNode(ObjId obj)
        {
            try
            {
                // Builds an HTML summary for a tree node: a folder summary for folders, server and
                // account details for the mailbox and server nodes.
                string summaryString = "";
                DataInfo data = new DataInfo();
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();


                // Add info about folder
                Data serverData = new Data();
                // Unknown ids give null.
                if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
                {
                    return null;
                }
                
                // Folders have Id different from RootId; server and mailbox nodes both have Id
                // equal to RootId.
                if (obj.RootId != obj.Id)
                {
                    // The cached child folder count picks the message: 0 says no items, 1 the
                    // singular form, anything else the plural, e.g. 3 gives SelectFoldersMsg with
                    // 3 and an unknown -1 also lands in the plural form.
                    int children = entity.folderCnt;
                    if (children == 0)
                    {
                        // The strings are tokens with '|' separated arguments, resolved by the
                        // display layer.
                        summaryString = string.Format("@@H3Tag|{0}|@@NoItemsMsg@@", entity.name);
                    }
                    else if (children == 1)
                    {
                        summaryString = string.Format("@@H3Tag|{0}|@@SelectFolderMsg|{1}|@@", entity.name, children);
                    }
                    else
                    {
                        summaryString = string.Format("@@H3Tag|{0}|@@SelectFoldersMsg|{1}|@@", entity.name, children);
                    }
                    
                    serverData.StringValue = summaryString;
                    serverData.Caption =   "@@FolderInfoPreviewMsg@@"; ;
                }
                else
                {
                    // The server and mailbox nodes share one mailbox entity, so both show that
                    // connection's version and host.
                    serverData.StringValue = string.Format("Server version: {0}<br/>Host: {1}<br/>", mailbox.ServerVersion, mailbox.Domain);

                    // this is a mailbox and not a server
                    if (obj.Parent.Id != 0)
                    {
                        // Without an SMTP address the account opened its own mailbox, so the
                        // address shown comes from the server.
                        if (string.IsNullOrEmpty(mailbox.Smtp))
                    {
                        serverData.StringValue += string.Format("Username: \"{0}\"<br/>", mailbox.Username);
                        serverData.StringValue += string.Format("Mailbox: {0}<br/>", mailbox.GetPrimarySMTP());
                    }
                    else
                    {
                            // With an SMTP address the mailbox was opened through impersonation,
                            // which the username line states.
                            serverData.StringValue += string.Format("Username: \"{0}\"(using Impersonation)<br/>", mailbox.Username);
                            serverData.StringValue += string.Format("Mailbox: {0} <br/>", mailbox.Smtp, mailbox.Username);
                    }
                        serverData.Caption =   "@@MailboxInfoPreviewMsg@@";
                    }
                    else
                    {
                        // The server node's parent id is 0, so it gets the server caption.
                        serverData.Caption =   "@@TabPagesNames/ServerInfo@@"; ;
                    }
                }

                // Every branch produces HTML, so one view with the HTML mode is always returned.
                serverData.Type = ViewMode.Html;
                data.Views.Add(serverData);

                return data;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }

        

        /// <summary>
        /// Unknown ids count as not original; otherwise the id's mailbox connection judges the XML.
        /// </summary>
        public bool IsOriginal(ObjId id, string inXML)
        {
            ESMailboxManager mailbox = null;
            EntityInfo entity = new EntityInfo();
            // Get Item ID
            if (!GetInfoByObjId(id.EWSid, ref mailbox, ref entity))
            {
                return false;
            }
            return mailbox.IsOriginal(inXML);
        }
        /// <summary>
        /// Creates an item from XML, either in the chosen folder or, when exporting to the original
        /// place, in a folder path rebuilt from the XML.
        /// </summary>
        public ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSID = false, bool bExportToOriginal = false)
        {
            
            try
            {
                // The mailbox node itself cannot take items unless the item is exported to its
                // original folder.
                if (objFolder.RootId == objFolder.Id && !bExportToOriginal)
                {
                    throw new EswExportToMailboxRootException("Can not create item in root folder");
                }

                ObjId New_Obj = null;

                ItemType item = null;
                ESMailboxManager mailbox = null;
                string destFolderId = null;

                EntityInfo entity = new EntityInfo();
                ItemInfo New_Item = new ItemInfo();

                if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entity))
                {
                    return null;
                }
                
                // Exporting to the original place creates the folder path named in the XML and
                // uses its id; otherwise the cached folder's Exchange id is the target.
                destFolderId = bExportToOriginal
                                ? mailbox.CreateItemPath(inXml)
                                : entity.ID.EWSid;

                // The last argument is true only for ordinary creation.
                item = mailbox.CreateNewItem(inXml, destFolderId, bCheckSID, !bExportToOriginal);
                
                // A null result from the mailbox gives null here too.
                if (item == null)
                {
                    return null;
                }


                // Exported items are not cached, so an empty ItemInfo with no ObjId comes back.
                if( bExportToOriginal )
                {
                    // dont need ObjID
                    return (New_Item);
                }

                // Table lock first and counter lock inside, matching the order used everywhere
                // else.
                lock (csIdTableLock)
                {
                    // Modify cached Info
                    entity.itemCnt++;
                    // The folder's cached item count is raised so GetItemsCnt reflects the new
                    // item without asking the server.
                    UpdateEntityInfo(entity);

                lock (csIdCount)
                {
                    idCount++;
                    // The new item is cached under the folder's id and root, so it can be
                    // previewed or deleted at once.
                    New_Obj = AddObjectToIdTable(idCount, objFolder.Id, objFolder.RootId, item.ItemId.Id, item.Subject);
                }
                }
                // Create ResultInfo
                New_Item.Description.Type = NodeType.Item;
                New_Item.Description.obj_id = New_Obj;
                New_Item.Description.Parent = objFolder;
                New_Item.Description.RootId = objFolder.RootId;
                New_Item.Description.Alias = GetAliasByType(item.ItemClass);
                New_Item.Data = FillDataItemInfo(item, mailbox);
                // Built the same way as GetItems entries, so the new item looks like a listed one.
                New_Item.Name = !string.IsNullOrEmpty(item.Subject) ? item.Subject : "No subject";
                
                
                return New_Item;
            }
            catch (EswException e)
            {
                Logger.WriteError(e, inXml);
                // Logs the XML up to just past the subject: IndexOf finds the start of
                // "</Subject>", and adding its 10 characters moves past it, e.g. a tag at 120
                // gives 130; a missing tag gives -1 + 10 = 9.
                Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e, inXml);
                Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
                throw new EswException(e.Message, e);
            }
        }
        /// <summary>
        /// Recreates the folder path named in the XML inside the mailbox of the given object.
        /// </summary>
        public void CreateFolderOriginal( ObjId objMailbox, string inXML )
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();

                // Get Item ID
                if (!GetInfoByObjId(objMailbox.EWSid, ref mailbox, ref entity))
                {
                    // Unlike most lookups here, a missing mailbox throws instead of returning a
                    // value.
                    throw new EswException("CreateFolderOriginal(): can`t find mailbox by objID");
                }
                

                // The folder id it returns is not used here.
                mailbox.CreateItemPath( inXML );
            }
            catch (EswException e)
            {
                // Only the message is logged, not the full exception.
                Logger.WriteLine( e.Message );
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteLine( e.Message );
                throw new EswException(e.Message, e);
            }
        }
        
        /// <summary>
        /// Delete item
        /// </summary>
        /// <param name="objItem">ObjId of the item for deleting</param>
        /// <returns>Result</returns>
        public bool DeleteItem(ObjId objItem)
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();

                if (!GetInfoByObjId(objItem.EWSid, ref mailbox, ref entity))
                {
                    return false;

                }
                // The server delete comes first; the cache is touched only after it succeeded.
                if (!mailbox.DeleteItem(entity.ID.EWSid))
                {
                    return false;
                }

                // entity is reused: this lookup replaces it with the parent folder's entry, whose
                // item count is then lowered.
                if (!GetInfoByObjId(objItem.Parent.EWSid, ref mailbox, ref entity))
                {
                    return false;
                }

                // A parent missing from the cache gives false although the item was already
                // deleted on the server.
                lock (csIdTableLock)
                {
                    // Modify cached Info
                    entity.itemCnt--;
                    UpdateEntityInfo(entity);
                }
                return true;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }

        /// <summary>
        /// Creates a subfolder whose class follows the icon, caches it with zero counts and returns
        /// its tree node.
        /// </summary>
        public NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconID = IconID.MessageFolder)
        {
            
            // An empty name is rejected before any lookup or server call.
            if( string.IsNullOrEmpty(folderName) )
                return null;

            try
            {
                ESMailboxManager mailbox = null;

                ObjId New_Obj = new ObjId();
                ObjId objDest = null;
                NodeInfo New_Folder = new NodeInfo();
                EntityInfo entity = new EntityInfo();
                // Lookup, server creation and cache update run under the table lock, so concurrent
                // changes to this folder's counts do not interleave.
                lock (csIdTableLock)
                {
                    // Get Item ID
                    if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entity))
                    {
                        return null;
                    }

                    // The icon picks the folder class, e.g. CalendarFolder gives
                    // "IPF.Appointment".
                    string folderType = GetFolderTypeByID(iconID);

                    // folderName is passed by ref, so the name cached and shown is whatever the
                    // mailbox leaves in it.
                    string newFolderId = mailbox.CreateFolder(entity.ID.EWSid, ref folderName, folderType);

                    if (string.IsNullOrEmpty(newFolderId))
                    {
                        return null;
                    }

                    // The parent's cached child count follows the new folder.
                    entity.folderCnt++;
                    UpdateEntityInfo(entity);
                    lock (csIdCount)
                    {
                        // A new folder starts with zero items and zero subfolders in the cache.
                        New_Obj = AddObjectToIdTable(++idCount, 
                            objFolder.Id, entity.ID.RootId, 
                            newFolderId, folderName, 0, 0 );
                    }
                }

                // Create ResultInfo
                New_Folder.Description.DataState = DataState.Idle;
                New_Folder.Description.obj_id = New_Obj;
                New_Folder.Description.Parent = objFolder;
                New_Folder.Description.RootId = New_Obj.RootId;
                New_Folder.Description.Alias = "Folder";
                New_Folder.CountType = SubView.Both;
                New_Folder.ListMode = ListMode.Both;
                New_Folder.IconId = (int)iconID;
                New_Folder.Type = NodeType.Folder;
                New_Folder.Name = folderName;
                // Set to the mailbox root, as for folders listed by GetSubLayer.
                New_Folder.Description.base_id.Id = New_Obj.RootId;

               
                return New_Folder;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }


        /// <summary>
        /// Deletes a folder on the server and lowers the parent's cached folder count.
        /// </summary>
        public bool DeleteFolder(ObjId objFolder)
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();
                if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entity))
                {
                    return false;
                }
                if (!mailbox.DeleteFolder(entity.ID.EWSid))
                {
                    return false;
                }
                // Like DeleteItem, a missing parent entry gives false after the server delete
                // already happened.
                if (!GetInfoByObjId(objFolder.Parent.EWSid, ref mailbox, ref entity))
                {
                    return false;
                }
                // The count change runs under the table lock like the other count updates.
                lock (csIdTableLock)
                {
                // Modify cached Info
                entity.folderCnt--;
                UpdateEntityInfo(entity);
                }
                return true;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw; ;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }


        /// <summary>
        /// Renames on the server first and updates the cached name only after success.
        /// </summary>
        public bool RenameFolder(ObjId objFolder, string newName)
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                EntityInfo entity = new EntityInfo();
                if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entity))
                {
                    return false;
                }
                if (!mailbox.RenameFolder(entity.ID.EWSid, newName))
                {
                    return false;
                }
                // Keeps GetDataNode summaries in step with the new name.
                entity.name = newName;
                UpdateEntityInfo(entity);
                return true;
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                // Unexpected exceptions are wrapped as EswInternalException here, not as
                // EswException like the other methods.
                throw new EswInternalException(e.Message, e);
            }
        }


        /// <summary>
        /// Creation Item Xml by ObjId
        /// </summary>
        /// <param name="objItem">Item ObjId</param>
        /// <returns>Xml Item</returns>
        public string CreateItemXml(ObjId objItem)
        {
            
            try
            {
                ESMailboxManager mailbox = null;
                string folderID = null;
                EntityInfo entity = new EntityInfo();

                if (!GetInfoByObjId(objItem.EWSid, ref mailbox, ref entity))
                {
                    return null;
                }

                // The cached Exchange id of the item is passed to the mailbox, which builds the
                // XML.
                folderID = entity.ID.EWSid;
                return mailbox.CreateItemXml(folderID);
            }
            catch (EswException e)
            {
                Logger.WriteError(e);
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw new EswException(e.Message, e);
            }
        }


        public void SetLocalTimeZone(bool flag)
        {
            // Read by FillDataItemInfo and GetAllProperties each time they build dates.
            this.isLocalTimeZone = flag;
        }


        #endregion

        #region PrivateFunctions

        /// <summary>
        /// One counter for servers, mailboxes, folders and items alike, so every ObjId number in
        /// this wrapper is unique; increments happen under csIdCount.
        /// </summary>
        private ulong idCount { set; get; }
        private bool bShowSystemFolders { set; get; }


        /// <summary>
        /// True by default, set by the constructor.
        /// </summary>
        private bool isLocalTimeZone{ set; get; }


        /// <summary>
        /// Turns a folder creation reported by a mailbox into a cached entity and an OnFolderCreate
        /// event; without a subscriber nothing is cached.
        /// </summary>
        private void FolderCreationEvent(object obj, ESMailboxManager.FolderCreateEventArgs folder)
        {
            if (OnFolderCreate != null)
            {
                ESMailboxManager mailbox = null;
                ObjId newObjId = new ObjId();

                EntityInfo entity = new EntityInfo();
                lock (csIdTableLock)
                {
                    // A parent not in the cache drops the event silently.
                    if (!GetInfoByObjId(folder.ParentID, ref mailbox, ref entity))
                    {
                        return;
                    }

                    entity.folderCnt++;
                    UpdateEntityInfo(entity);
                    lock (csIdCount)
                    {
                        // The new folder is cached under the parent's id and root with zero
                        // counts.
                        newObjId = AddObjectToIdTable(++idCount, entity.ID.Id, entity.ID.RootId, folder.ID, folder.Name, 0, 0);
                    }

                }

                NodeInfo newFolder = new NodeInfo();
                newFolder.Description.DataState = DataState.Idle;
                newFolder.Description.obj_id = newObjId;
                // The parent is taken from the cache entry, not from the event, so its numeric ids
                // are the ones the caller knows.
                newFolder.Description.Parent = entity.ID;
                newFolder.Description.RootId = newObjId.RootId;
                newFolder.Description.Alias = "Folder";
                newFolder.CountType = SubView.Both;
                newFolder.ListMode = ListMode.Both;
                newFolder.IconId = (int)this.GetIconByType(folder.Type);
                newFolder.Type = NodeType.Folder;
                newFolder.Name = folder.Name;
                newFolder.Description.base_id.Id = newObjId.RootId;
                // Raised after the locks are released, so handlers can call back into this
                // wrapper.
                OnFolderCreate(this, new FolderCreateEventArgs(newFolder));
            }
        }

        /// <summary>
        /// add entity Info with user ExchangeID
        /// </summary>
        /// <param name="ent"></param>
        /// <returns>Return ObjId</returns>
        private ObjId AddObjectToIdTable(EntityInfo ent)
        {
            EntityInfo entity;
            // The Exchange id is the key, so one server object never gets two ObjIds.
            if (!idTable.TryGetValue(ent.ID.EWSid, out entity))
            {
                idTable.Add(ent.ID.EWSid, ent);
            }
            else
            {
                // For a duplicate the existing ObjId is kept and the new data replaces the rest,
                // e.g. fresh counts from a relisting keep the old numeric id.
                ent.ID = entity.ID;
                UpdateEntityInfo(ent);
            }
            return ent.ID;
        }

        /// <summary>
        /// add entity Info
        /// </summary>
        /// <returns>Return ObjId</returns>
        private ObjId AddObjectToIdTable(ulong idObj, ulong idParent, ulong idMailbox, string idEWS, string name, int cntItem = 0, int cntFolder = 0)
        {
            // Convenience overload that builds the entity from its parts; callers supply the id
            // already drawn from idCount.
            EntityInfo ent = new EntityInfo(idObj, idParent, idMailbox, idEWS, name, cntItem, cntFolder);
            return AddObjectToIdTable(ent);
        }

        /// <summary>
        /// Replaces the connection under the root mailbox id of the cached object; returns false
        /// when the object is unknown.
        /// </summary>
        private bool SetMailboxByObjId(string idObj, ESMailboxManager outMailbox)
        {
            try
            {
                if (idTable.ContainsKey(idObj))
                {
                    EntityInfo entInfo = idTable[idObj];
                    // The indexer adds or replaces, so a missing mailbox entry is created rather
                    // than reported.
                    mapIdMailbox[entInfo.ID.RootId] = outMailbox;
                }
                else
                {
                    return false;
                }
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get info by Obj_id
        /// </summary>
        /// <param name="idObj">Object ID</param>
        /// <param name="outMailbox">Pointer to the mailbox Manager pool</param>
        /// <param name="entInfo">Pointer to placefor entinfo</param>
        /// <returns>result</returns>
        private bool GetInfoByObjId(string idObj, ref ESMailboxManager outMailbox, ref EntityInfo entInfo)
        {
            try
            {
                // First step: the Exchange id must be in the cache.
                if (idTable.ContainsKey(idObj))
                {
                    // entInfo is set even if the mailbox lookup below fails, although the call
                    // then reports false.
                    entInfo = idTable[idObj];
                }
                else
                {
                    return false;
                }
                // Second step: the entity's root id must name a live connection.
                if (mapIdMailbox.ContainsKey(entInfo.ID.RootId))
                {
                    outMailbox = mapIdMailbox[entInfo.ID.RootId];
                }
                else
                {
                    return false;
                }
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two lookups: GUID to mailbox id, then id to connection; a miss at either gives false.
        /// </summary>
        private bool GetMailboxByGuid(string guid, ref ESMailboxManager outMailbox)
        {
            try
            {
                ulong mailboxId;
                mailboxId = mapGuidMailboxId[guid];

                outMailbox = this.mapIdMailbox[mailboxId];
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Writes through the indexer, so an entry missing under that Exchange id is added rather
        /// than rejected.
        /// </summary>
        private bool UpdateEntityInfo(EntityInfo entInfo)
        {
            try
            {
                idTable[entInfo.ID.EWSid] = entInfo;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            return true;
        }
        #region Icons Methods

        /// <summary>
        /// Compares the exact runtime type, so a subclass of any listed folder type gets no icon.
        /// </summary>
        private IconID GetIconByType(BaseFolderType folder)
        {
            if (folder.GetType() == typeof(FolderType))
            {
                return IconID.MessageFolder;
            }
            else if (folder.GetType() == typeof(CalendarFolderType))
            {
                return IconID.CalendarFolder;
            }
            else if (folder.GetType() == typeof(TasksFolderType))
            {
                return IconID.TaskFolder;
            }
            else if (folder.GetType() == typeof(ContactsFolderType))
            {
                return IconID.ContactFolder;
            }
            return IconID.None;
        }

        /// <summary>
        /// Exact runtime type comparison like the folder overload; other item types get None.
        /// </summary>
        private IconID GetIconByType(ItemType item)
        {
            if (item.GetType() == typeof(CalendarItemType))
            {
                return IconID.CalendarFolder;
            }
            else if (item.GetType() == typeof(MessageType))
            {
                return IconID.MessageItem;
            }
            else if (item.GetType() == typeof(ContactItemType))
            {
                return IconID.ContactFolder;
            }
            else if (item.GetType() == typeof(TaskType))
            {
                return IconID.TaskFolder;
            }
            return IconID.None;
        }

        /// <summary>
        /// Maps a folder or item class string to an icon by substring tests run top to bottom, the
        /// first match winning, e.g. "IPF.Note" gives MessageFolder, "IPM.Note" gives MessageItem
        /// and "IPF.Appointment" gives CalendarFolder.
        /// </summary>
        private IconID GetIconByType(string type)
        {
            if (String.IsNullOrEmpty(type))
            {
                return IconID.None;
            }

            else if (type == "IPF")
            {
                // Only the exact string "IPF" marks the mailbox root.
                return IconID.MailboxRoot;
            }

            else if (type.Contains("Note"))
            {
                // Strings containing "Note" split on "IPM": without it a folder icon, with it an
                // item icon.
                if (type.IndexOf("IPM") < 0)
                {
                    return IconID.MessageFolder;
                }
                else
                {
                    return IconID.MessageItem;
                }
            }

            else if (type.Contains("Appointment") || type.Contains("Schedule"))
            {
                return IconID.CalendarFolder;
            }

            else if (type.Contains("Contact"))
            {
                return IconID.ContactFolder;
            }

            else if (type.Contains("StickyNote"))
            {
                return IconID.NotesFolder;
            }

            else if (type.Contains("Task"))
            {
                return IconID.TaskFolder;
            }

            else if (type.Contains("Journal") || type.Contains("Activity"))
            {
                return IconID.JournalFolder;
            }

            else if( type.Contains( "DistList" ))
            {
                return IconID.ESDistList;
            }

            else if( type.Contains( "Rss" ))
            {
                return IconID.ESRSS;
            }
            else if( type.Contains( "Post" ))
            {
                return IconID.ESPosting;
            }

            // Classes matching none of the tests get no icon.
            return IconID.None;
        }


        #endregion


        /// <summary>
        /// Filling in the columns for preview table
        /// </summary>
        /// <param name="item">Place for read types</param>
        private List<Field> FillDataItemInfo(ItemType item, ESMailboxManager mailbox)
        {
            // Builds the list columns for one item in display order: type icon, attachment icon,
            // subject, sender, recipients and creation time.
            const int FIELDS_COUNT = FLDCNT;
            List<Field> fields = new List<Field>(FIELDS_COUNT);

            /// Columns Info

            // Column 1 Icon
            Field fld1 = new Field();
            fld1.Name =  "@@Column1Msg@@"; ;
            fld1.Icon = (int)this.GetIconByType(item.ItemClass);
            fld1.Type = TableItemType.Icon;
            // Column masks name the column groups each field belongs to.
            fld1.ColumnMask.Add( Field.SearchColumnNo );
            fields.Add(fld1);

            // Column 6 Attach icon 
            Field fld6 = new Field();
            fld6.Name = "@@Column6Msg@@";
            fld6.ColumnMask.Add(Field.SearchColumnNo);
            fld6.Type = TableItemType.Attach;
            // The paper clip appears only when the item reports attachments; otherwise the column
            // stays without icon.
            if (item.HasAttachments)
            {
                fld6.Icon = (int)IconID.PaperClip;
            }
            fields.Add(fld6);


            // Column 2 Subject
            Field fld2 = new Field();
            fld2.Name =  "@@Column2Msg@@"; ;
            fld2.Text = item.Subject;
            fld2.ColumnMask.Add(Field.MailColumnNo);
            fld2.Type = TableItemType.Text;
            fields.Add(fld2);

            // Column 4 From Email
            Field fld4 = new Field();
            fld4.Name =  "@@Column4Msg@@"; ;
            // Messages with a From address show its name; other items fall back to an extended
            // property, and the column stays empty when neither exists.
            if (item is MessageType && ((MessageType)item).From != null)
            {
                fld4.Text = ((MessageType)item).From.Item.Name;
            }
            else
            {
                ExtendedPropertyType proper = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0xC1A);
                if (proper != null)
                {
                    fld4.Text = ((string)proper.Item);
                }
            }
            fld4.ColumnMask.Add(Field.MailColumnNo);
            fld4.Type = TableItemType.Text;
            fields.Add(fld4);

            // Column 5 To
            Field fld5 = new Field();
            fld5.Name =  "@@Column5Msg@@"; ;
            fld5.Text = item.DisplayTo;
            fld5.ColumnMask.Add(Field.MailColumnNo);
            fld5.Type = TableItemType.Text;
            fields.Add(fld5);


            // Column 7 Timestamp
            Field fld7 = new Field();
            fld7.Name =  "@@Column7Msg@@"; ;
            
            fld7.ColumnMask.Add(Field.DateColumnNo);
            fld7.ColumnMask.Add(Field.MailColumnNo);
            fld7.Type = TableItemType.Date;
            // Text and sortable time come from the same value, converted to local time only when
            // isLocalTimeZone is set.
            fld7.Text =  isLocalTimeZone ? item.DateTimeCreated.ToLocalTime().ToString() : item.DateTimeCreated.ToString();
            fld7.Time =  isLocalTimeZone ? item.DateTimeCreated.ToLocalTime() : item.DateTimeCreated;
            fields.Add(fld7);

            return fields;
        }


        /// <summary>
        /// Asks the mailbox for a live item count; an unknown object counts as zero.
        /// </summary>
        private int GetItemsCntHard(ObjId obj)
        {
            ESMailboxManager mailbox = null;
            EntityInfo entity = new EntityInfo();
            // Get Info
            if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entity))
            {
                return 0;
            }
            return mailbox.GetItemsCntHard(entity.ID.EWSid);
        }

        /// <summary>
        /// Maps an item class to a display alias; exact matches except for the "IPM.Schedule"
        /// prefix test, and null, empty or unknown classes give "&amp;Message".
        /// </summary>
        private string GetAliasByType(string type)
        {
            if (String.IsNullOrEmpty(type))
            {
                return "&Message";
            }
            if (type == "IPM.Note")
            {
                return "&Message";
            }
            else if (type == "IPM.Appointment" || type.Contains("IPM.Schedule"))
            {
                return "Appo&intment";
            }
            else if (type == "IPM.Contact")
            {
                return "Co&ntact";
            }
            else if (type == "IPM.StickyNote")
            {
                return "Stic&ky note";
            }
            else if (type == "IPM.Task")
            {
                return "&Task";
            }
            return "&Message";
        }

        /// <summary>
        /// Only text and HTML bodies have view modes; everything else gives None.
        /// </summary>
        private ViewMode GetViewModeByBodyType(BodyTypeType bodyType)
        {
            switch (bodyType)
            {
                case BodyTypeType.Text:
                    return ViewMode.Text;
                case BodyTypeType.HTML:
                    return ViewMode.Html;
                default:
                    return ViewMode.None;
            }
        }

        /// <summary>
        /// Skips null values entirely, so absent optional properties leave no empty row.
        /// </summary>
        private void AddRowToPropTable(ref List<List<string>> strTable, string propName, object value)
        {
            if (value == null) return;
            AddRowToPropTable(ref strTable, new string[2]{propName, value.ToString()});
        }

        /// <summary>
        /// Adds the given strings as one row even when a value is null, unlike the overload above.
        /// </summary>
        private void AddRowToPropTable(ref List<List<string>> strTable, string[] strVals)
        {
            List<string> row = new List<string>();
            foreach (string st in strVals)
            {
                row.Add(st);
            }
            strTable.Add(row);
        }

        /// <summary>
        /// Builds a folder class as "IPF." plus a suffix; MessageItem and any icon without a case
        /// give "IPF.Note", e.g. JournalFolder gives "IPF.Journal".
        /// </summary>
        private string GetFolderTypeByID(IconID iconID)
        {
            string folderType = "IPF.";
            switch (iconID)
            {
                case (IconID.MessageFolder):
                case (IconID.MessageItem):
                    folderType += "Note";
                    break;
                case (IconID.CalendarFolder):
                    folderType += "Appointment";
                    break;
                case (IconID.ContactFolder):
                    folderType += "Contact";
                    break;
                case (IconID.NotesFolder):
                    folderType += "StickyNote";
                    break;
                case (IconID.TaskFolder):
                    folderType += "Task";
                    break;
                case (IconID.JournalFolder):
                    folderType += "Journal";
                    break; 
                default:
                    folderType += "Note";
                    break;
        }
            return folderType;
        }

        /// <summary>
        /// Public folder parameters: fixed GUID, current Windows account, no impersonation, and the
        /// Exchange server from the directory as host.
        /// </summary>
        private ConnectionParameters GetConnectionParametersForPublicFolder( )
        {
            Logger.WriteLine( "*Getting connection parameters for PublicFolder*");
            ConnectionParameters res = new ConnectionParameters();
            try
            {
                res.guid = Diagnostics.PF_GUID;
                res.IsPublicFolder = true;
                res.bUseDefaultCredentials = true;
                res.bUseImpersonation = false;
              

                string cas = GetCAS();

                if (!string.IsNullOrEmpty(cas))
                {
                    res.domain = cas;
                }
                else
                {
                    // Without a server name there is no host to connect to, so the parameters are
                    // marked as not connected.
                    res.IsConnected = false;
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                // A directory failure from GetCAS is logged and reported the same way.
                res.IsConnected = false;
            }
            return res;
        }

        /// <summary>
        /// Adds calendar rows; optional dates appear only when marked as specified, and null values
        /// are skipped by the row helper.
        /// </summary>
        private void GetCalendarProperties(ref List<List<string>> strTable, CalendarItemType item)
        {
            AddRowToPropTable(ref strTable, "Start", item.Start);
            AddRowToPropTable(ref strTable, "End", item.End);
            AddRowToPropTable(ref strTable, "Duration", item.Duration);
            AddRowToPropTable(ref strTable, "ConferenceType", item.ConferenceType);
            AddRowToPropTable(ref strTable, "IsRecurring", item.IsRecurring);
            AddRowToPropTable(ref strTable, "IsAllDayEvent", item.IsAllDayEvent);
            if (item.ReminderDueBySpecified)
            {
                AddRowToPropTable(ref strTable, "RemindDueBy", item.ReminderDueBy);
            }
            AddRowToPropTable(ref strTable, "RemindMinutesBefore", item.ReminderMinutesBeforeStart);
            AddRowToPropTable(ref strTable, "TimeZone", item.TimeZone);
            AddRowToPropTable(ref strTable, "Location", item.Location);
            AddRowToPropTable(ref strTable, "BusyStatus", item.LegacyFreeBusyStatus.ToString());
            // When the attendee list gives nothing, the display string of the item is used
            // instead.
            string mimeValue = GetMimeList(item.RequiredAttendees);
            if (string.IsNullOrEmpty(mimeValue))
            {
                mimeValue = item.DisplayTo;
            }
            AddRowToPropTable(ref strTable, new string[2] { "MIME To", mimeValue });
            mimeValue = GetMimeList(item.OptionalAttendees);
            if (string.IsNullOrEmpty(mimeValue))
            {
                mimeValue = item.DisplayCc;
            }
            AddRowToPropTable(ref strTable, new string[2] { "MIME Cc", mimeValue });
            // Resources fill the "MIME Bcc" row, with no fallback.
            mimeValue = GetMimeList(item.Resources);
            AddRowToPropTable(ref strTable, new string[2] { "MIME Bcc", mimeValue });
            ExtendedPropertyType from = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0xC1A);
            if (from != null)
            {
                AddRowToPropTable(ref strTable, "From", (string)from.Item);
            }
            // Required attendees are also listed as bare addresses, each followed by "; ".
            if (item.RequiredAttendees != null)
            {
                string attendees = "";
                foreach (AttendeeType attend in item.RequiredAttendees)
                {
                    attendees += (attend.Mailbox.EmailAddress + "; ");
                }
                AddRowToPropTable(ref strTable, new string[2] { "RequiredAttendees", attendees });
            }
        }

        /// <summary>
        /// Adds contact rows; birthday and anniversary appear only when marked as specified.
        /// </summary>
        private void GetContactProperties(ref List<List<string>> strTable, ContactItemType item)
        {
            AddRowToPropTable(ref strTable, "Surname", item.Surname);
            AddRowToPropTable(ref strTable, "Middlename", item.MiddleName);
            AddRowToPropTable(ref strTable, "GivenName", item.GivenName);
            AddRowToPropTable(ref strTable, "DisplayName", item.DisplayName);
            if (item.BirthdaySpecified)
            {
                AddRowToPropTable(ref strTable, "Birthday", item.Birthday);
            }
            AddRowToPropTable(ref strTable, "CompanyName", item.CompanyName);
            AddRowToPropTable(ref strTable, "Department", item.Department);
            AddRowToPropTable(ref strTable, "Generation", item.Generation);
            AddRowToPropTable(ref strTable, "Initials", item.Initials);
            AddRowToPropTable(ref strTable, "JobTitle", item.JobTitle);
            AddRowToPropTable(ref strTable, "Manager", item.Manager);
            AddRowToPropTable(ref strTable, "MiddleName", item.MiddleName);
            AddRowToPropTable(ref strTable, "Mileage", item.Mileage);
            AddRowToPropTable(ref strTable, "Nickname", item.Nickname);
            AddRowToPropTable(ref strTable, "OfficeLocation", item.OfficeLocation);
            if (item.WeddingAnniversarySpecified)
            {
                AddRowToPropTable(ref strTable, "WeddingAnniversary", item.WeddingAnniversary);
            }
            ExtendedPropertyType from = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0xC1A);
            if (from != null)
            {
                AddRowToPropTable(ref strTable, "From", from.Item);
            }
            // All email entries are joined, each followed by "; ".
            if (item.EmailAddresses != null)
            {
                string emails = "";
                foreach (EmailAddressDictionaryEntryType email in item.EmailAddresses)
                {
                    emails = emails + email.Value + "; ";
                }
                AddRowToPropTable(ref strTable, new string[2] { "Emails", emails });
            }
        }

        /// <summary>
        /// Formats attendees as quoted names with the address in angle brackets when present, e.g.
        /// "N1" &lt;e1&gt;; "N2"; for two entries where the second has no address; null gives an
        /// empty string.
        /// </summary>
        private string GetMimeList(AttendeeType[] attendees)
        {
            if (attendees == null)
            {
                return "";
            }

            String RES = ""; ;
            foreach (AttendeeType att in attendees)
            {
                RES += "\"" + att.Mailbox.Name + "\"";
                if (!string.IsNullOrEmpty(att.Mailbox.EmailAddress))
                {
                    RES += " <" + att.Mailbox.EmailAddress + ">";
                }
                RES += "; ";
            }
            return RES;
        }

        /// <summary>
        /// Same format as the attendee overload, for plain recipient arrays.
        /// </summary>
        private string GetMimeList(EmailAddressType[] recipients)
        {
            if (recipients == null)
            {
                return "";
            }

            String RES = ""; ;
            foreach (EmailAddressType rep in recipients)
            {
                RES += "\"" + rep.Name + "\"";
                if (!string.IsNullOrEmpty(rep.EmailAddress))
                {
                    RES += " <" + rep.EmailAddress + ">";
                }
                RES += "; ";
            }
            return RES;
        }

        /// <summary>
        /// For messages adds sender, topic and the three recipient lists; for other items a sender
        /// from an extended property; then a fixed set of extended properties, each row only when
        /// that property exists.
        /// </summary>
        private void GetItemProperties(ref List<List<string>> strTable, ItemType item)
        {
            if (item is MessageType)
            {
                MessageType message = item as MessageType;
                if (message.Sender != null)
                {
                    AddRowToPropTable(ref strTable, new string[2] { "From", message.Sender.Item.Name });
                }
                AddRowToPropTable(ref strTable, new string[2] { "ConversationTopic", message.ConversationTopic });
                string mimeValue = GetMimeList(message.ToRecipients);

                AddRowToPropTable(ref strTable, new string[2] { "MIME To", mimeValue });
                mimeValue = GetMimeList(message.CcRecipients);
                AddRowToPropTable(ref strTable, new string[2] { "MIME Cc", mimeValue });
                mimeValue = GetMimeList(message.BccRecipients);
                AddRowToPropTable(ref strTable, new string[2] { "MIME Bcc", mimeValue });
            }
            else
            {
                ExtendedPropertyType from = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0xC1A);
                if (from != null)
                {
                    AddRowToPropTable(ref strTable, "From", from.Item);
                }
            }
            // entryType is reused for every lookup below; each row is added only when its property
            // is present.
            ExtendedPropertyType entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8700);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "EntryType", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8706);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "JournalStartTime", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8708);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "JournalEndTime", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8707);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "JournalDuration", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8539);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "JournalCompany", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B00);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "NoteColor", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B02);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "NoteHeight", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B03);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "NoteWidth", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B04);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "NoteLeft", entryType.Item);
            }
            entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B05);
            if (entryType != null)
            {
                AddRowToPropTable(ref strTable, "NoteTop", entryType.Item);
            }
        }

        /// <summary>
        /// Adds task rows; dates are shown only when marked as specified, and the completion date
        /// only for complete tasks.
        /// </summary>
        private void GetTaskProperties(ref List<List<string>> strTable, TaskType item)
        {
            AddRowToPropTable(ref strTable, "Status", item.Status);
            AddRowToPropTable(ref strTable, "Complete", item.IsComplete);
            AddRowToPropTable(ref strTable, "ReminderMinutesBeforeStart", item.ReminderMinutesBeforeStart);
            if (item.DueDateSpecified)
            {
                AddRowToPropTable(ref strTable, "DueDate", item.DueDate);
            }
            AddRowToPropTable(ref strTable, "ReminderIsSet", item.ReminderIsSet);
            if (item.StartDateSpecified)
            {
                AddRowToPropTable(ref strTable, "StartDate", item.StartDate);
            }
            // The completion date is added only when the task says it is complete.
            if (item.IsComplete)
            {
                AddRowToPropTable(ref strTable, "CompleteDate", item.CompleteDate);
            }
            AddRowToPropTable(ref strTable, "Owner", item.Owner);
            AddRowToPropTable(ref strTable, "TotalWork", item.TotalWork);
            AddRowToPropTable(ref strTable, "PercentComplete", item.PercentComplete);
            AddRowToPropTable(ref strTable, "IsRecurring", item.IsRecurring);
            AddRowToPropTable(ref strTable, "IsTeamTask", item.IsTeamTask);
            AddRowToPropTable(ref strTable, "Mileage", item.Mileage);
            if (item.AssignedTimeSpecified)
            {
                AddRowToPropTable(ref strTable, "AssignedTime", item.AssignedTime);
            }
            // Companies and contacts are joined, each followed by "; ".
            if (item.Companies != null)
            {
                string companies = "";
                foreach (string company in item.Companies)
                {
                    companies = companies + company + "; ";
                }
                AddRowToPropTable(ref strTable, new string[2] { "Companies", companies });
            }
            if (item.Contacts != null)
            {
                string contacts = "";
                foreach (string contact in item.Contacts)
                {
                    contacts = contacts + contact + "; ";
                }
                AddRowToPropTable(ref strTable, new string[2] { "Contacts", contacts });
            }
        }

        /// <summary>
        /// Picks the rows that depend on the item's type; the checks run in order and the last
        /// branch takes every remaining item, messages included.
        /// </summary>
        private void GetSpecialProperties(ref List<List<string>> strTable, ItemType item)
        {
            if (item is CalendarItemType)
            {
                GetCalendarProperties(ref strTable, item as CalendarItemType);
            }
            else if (item is ContactItemType)
            {
                GetContactProperties(ref strTable, item as ContactItemType);
            }
            else if (item is TaskType)
            {
                GetTaskProperties(ref strTable, item as TaskType);
            }
            else if (item is MessageType || item is ItemType)
            {
                GetItemProperties(ref strTable, item);
            }
        }

        /// <summary>
        /// Builds the property table: common rows first, then the type-specific rows from
        /// GetSpecialProperties.
        /// </summary>
        private List<List<string>> GetAllProperties(ItemType item)
        {
            List<List<string>> res = new List<List<string>>();

            AddRowToPropTable(ref res, "Subject", item.Subject);
            // Dates follow the isLocalTimeZone setting, like the list columns.
            AddRowToPropTable(ref res, "ClientSubmitTime", isLocalTimeZone ? item.DateTimeSent.ToLocalTime() : item.DateTimeSent);
            AddRowToPropTable(ref res, "ClientReceiveTime", isLocalTimeZone ? item.DateTimeReceived.ToLocalTime() : item.DateTimeReceived);
            AddRowToPropTable(ref res, "To", item.DisplayTo);
            AddRowToPropTable(ref res, "Cc", item.DisplayCc);
            AddRowToPropTable(ref res, "Created", isLocalTimeZone ? item.DateTimeCreated.ToLocalTime() : item.DateTimeCreated);
             
            AddRowToPropTable(ref res, "Type", item.ItemClass);
            AddRowToPropTable(ref res, "Importance", item.Importance.ToString());
            AddRowToPropTable(ref res, "Sensitivity", item.Sensitivity.ToString());
            ExtendedPropertyType extend = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0xE07);
            if (extend != null)
            {
                // The flag word is tested with mask 8 and shown as "IsDraft", e.g. 9 gives 9 & 8 =
                // 8, which converts to True.
                int messageFlags = Convert.ToInt32(extend.Item);
                AddRowToPropTable(ref res, new string[2] { "IsDraft", Convert.ToBoolean(messageFlags & 8).ToString() });
            }
            ExtendedPropertyType entryType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8700);
            if (entryType != null)
            {
                AddRowToPropTable(ref res, new string[2] { "EntryType", (string)entryType.Item });
            }
            ExtendedPropertyType icon = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x1080);
            if (icon != null)
            {
                AddRowToPropTable(ref res, new string[2] { "IconIndex", icon.Item.ToString() });
            }
            // The whole body text is added as a row named after its body type.
            if (item.Body != null)
            {
                AddRowToPropTable(ref res, new string[2] { item.Body.BodyType1.ToString(), item.Body.Value });
            }
            if (item.Attachments != null)
            {
                AddRowToPropTable(ref res, new string[2] { "Attachments", item.Attachments.Length.ToString() });
            }
            this.GetSpecialProperties(ref res, item);
            return res;
        }

        /// <summary>
        /// Picks the addresses to connect to and strips domain decoration from username; with
        /// default credentials the username is left as it is and the domain is resolved.
        /// </summary>
        private List<string> GetDomainIPList( string domain, bool bDefaultCredential, ref string username )
        {
            List<string> ipList = null;
            // A "user@suffix" name loses the suffix, e.g. "u@x" becomes "u".
            int splitPos = bDefaultCredential ? -1 : username.IndexOf("@");
            if (splitPos != -1)
            {
                username = username.Substring(0, splitPos);
            }

            splitPos = bDefaultCredential ? -1 : username.IndexOf("\\");
            if (splitPos == -1)
            {
                ipList = ESWUtils.GetIPListFromDomain(domain);
            }
            else
            {
                ipList = ESWUtils.GetIPListFromDomain(username.Substring(0, splitPos));
                username = username.Substring(splitPos + 1);
            }
            return ipList;
        }

        /// <summary>
        /// Works out the account name used to connect and clears smtp when it names the account's
        /// own mailbox, so no impersonation is requested.
        /// </summary>
        private string GetUserName( string username, bool bDefaultCredential, ref string smtp )
        {

            // The name part is taken from the given user, and the current Windows user is used
            // when none was given with default credentials.
            string result = ESWUtils.GetNameFromAddress(username);
            if (string.IsNullOrEmpty(result))
            {
                if (bDefaultCredential)
                {
                    result = ESWUtils.GetCurrentUsername();
                }
            }

            // Case-insensitive match of the account name against the name part of smtp, e.g. user
            // "U" and smtp "u@..." clear smtp.
            if( result.Equals(ESWUtils.GetNameFromAddress(smtp), StringComparison.OrdinalIgnoreCase)
                )
            {
                // Own mailbox, no impersonation needed
                smtp = null;
            }

            return result;
        }

        /// <summary>
        /// Display name of the mailbox: the SMTP address when impersonating, otherwise
        /// userName@domain; public folders get " (PF)".
        /// </summary>
        private string GetMailboxName( string userName, string smtp, string domain, bool bIsPublicFolder )
        {
            string pfAddon = bIsPublicFolder ? " (PF)" : "";
            if (string.IsNullOrEmpty(smtp))
            {
                return userName + "@" + domain + pfAddon;
            }
            return smtp + pfAddon;
        }

        /// <summary>
        /// Cache key for the mailbox: the SMTP address when impersonating, otherwise
        /// userName@domainIP, with " (PF)" for public folders so they never share an entry with the
        /// user's mailbox.
        /// </summary>
        private string GetEmailAddress( string userName, string smtp, string domainIP, bool bIsPublicFolder )
        {
            string pfAddon = bIsPublicFolder ? " (PF)" : "";
            if (string.IsNullOrEmpty(smtp))
            {
                return userName + "@" + domainIP + pfAddon;
            }
            return smtp + pfAddon;
        }
        #endregion

    }


}
