/*
 * Wraps an Exchange Web Services binding for one mailbox or for the public folder tree. It covers
 * folder lookup, counting, creation, renaming and deletion, item paging and fetching, import of
 * items from XML, and attachment retrieval. The constructor only builds the binding with
 * credentials, URL and optional impersonation. GetConnectionFolderId must run next: it makes the
 * first server round trip, records the mailbox GUID and primary SMTP address, and picks both the
 * request version and the version handed to the XML parser. CreateNewItem turns parser output into
 * a stored item, adding attachments one by one and relocating items the target folder rejects,
 * while GetFolderIdByPath resolves or builds a folder chain and raises OnFolderCreateInMailbox for
 * each folder it creates.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using eswrapper;
using eswrapper.ExchangeWebServices;
using eswrapper.xmlparser;

namespace eswrapper
{
//*********************************************************************************************
    internal class ESMailboxManager
    {
        /// <summary>
        /// Binding through which every request goes. ConnectToMailBox creates it once and it is
        /// then reused; GetConnectionFolderId rewrites its RequestServerVersionValue after the
        /// first call to the server.
        /// </summary>
        private ExchangeServiceBinding m_mailbox;
        /// <summary>
        /// Version handed to XmlItemParser in CreateNewItem. It starts at Exchange2013 and changes
        /// only when GetConnectionFolderId runs, where it may end up different from the request
        /// version (see the Exchange2010 case there).
        /// </summary>
        private ExchangeVersionType verES = ExchangeVersionType.Exchange2013;
        /// <summary>
        /// Payload of OnFolderCreateInMailbox, filled by GetFolderIdByPath. It carries the new
        /// folder's id, its parent's id, the name actually used (including any numeric suffix
        /// CreateFolder added) and the folder class taken from the path.
        /// </summary>
        public class FolderCreateEventArgs : EventArgs {
                public readonly string ID;
                public readonly string ParentID;
                public readonly string Name;
                public readonly string Type;
                public FolderCreateEventArgs(string ewsId, string ewsIdParent, string name, string type) {
                    ID = ewsId;
                    ParentID = ewsIdParent;
                    Name = name;
                    Type = type;
                }
            }
        public delegate void FolderCreateDelegate(Object sender, FolderCreateEventArgs args);
        /// <summary>
        /// Raised from GetFolderIdByPath once for each folder it has to create, after the server
        /// accepted it; nothing is raised for folders that already existed.
        /// </summary>
        public event FolderCreateDelegate OnFolderCreateInMailbox;

        /// <summary>
        /// A folder counts as system when its class is set and is not one of the listed user
        /// classes. Any class containing IPF.Note passes, so IPF.Note.Custom counts as a user
        /// folder, while the other classes must match exactly; IPF.Configuration, for example,
        /// returns true. An empty or null class returns false. GetSubCnt and UpdateSubFoldersCnt
        /// use this test to leave system folders out of their counts.
        /// </summary>
        public static bool IsSystemFolder(BaseFolderType folder)
        {
            string folderClass = folder.FolderClass;
            if (string.IsNullOrEmpty(folderClass))
                return false;
            if (folderClass.Contains("IPF.Note")|| folderClass == "IPF.Appointment" || folderClass == "IPF.Task" ||
                folderClass == "IPF.Contact" || folderClass == "IPF.StickyNote" || folderClass == "IPF.Journal" || folderClass == "IPF")
                return false;

            return true;
        }

        /// <summary>
        /// Stores the connection settings and builds the binding. No request reaches the server
        /// here, so m_bConnected only reflects that the binding object exists. An empty domainName
        /// falls back to domainIP for the URL, while domainIP always stays the credential domain.
        /// </summary>
        public ESMailboxManager(string domainIP, string domainName, string username, string password, string smtp,
            bool bDefaultCredential = false, bool bIsPublicFodler = false)
        {
            m_domainIP = domainIP;
            m_bIsPublicFolder = bIsPublicFodler;
            m_domainName = string.IsNullOrEmpty(domainName) ? domainIP : domainName;
            m_username = username;
            m_password = password;
            m_smtp = smtp;
            // The mismatch flag is static, so every new manager resets it to true for all
            // instances, undoing an earlier SetIsThrowMailboxMismatchExceptionFlag(false).
            m_IsThrowMailboxMismatchException = true;

            // ServicePointManager holds one callback for the whole process, so this assignment
            // affects every HTTPS connection the process makes, not only this binding, and each
            // construction assigns it again.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);
            // ConnectToMailBox either returns true or rethrows, so a failure here propagates out
            // of the constructor instead of leaving m_bConnected false.
            m_bConnected = ConnectToMailBox(bDefaultCredential);
        }
        /// <summary>
        /// The finalizer only drops the reference to the binding and releases nothing else.
        /// </summary>
        ~ESMailboxManager() {
            m_mailbox = null;
        }
        /// <summary>
        /// Changes the static flag that CreateNewItem reads for every instance; the next
        /// constructor call sets it back to true.
        /// </summary>
        public static void SetIsThrowMailboxMismatchExceptionFlag(bool flag) {
            m_IsThrowMailboxMismatchException = flag;
        }
        /// <summary>
        /// Null until GetConnectionFolderId runs. After that it holds the product name built by
        /// ESWUtils.GetESProductName rather than the raw version string, and writes are discarded.
        /// </summary>
        public string ServerVersion {
            get { return m_ServerVersion; }
            set {}
        }
        /// <summary>
        /// The setters of these properties discard the value, so the connection settings stay as
        /// they were passed to the constructor.
        /// </summary>
        public string Username {
            get { return m_username; }
            set { }
        }

        public string Domain {
            get { return m_domainIP; }
            set { }
        }
        public string Smtp {
            get { return m_smtp; }
            set { }
        }
        /// <summary>
        /// Joins the login name with the domain given as domainIP. This is not the address resolved
        /// by FindPrimarySMTP, which GetPrimarySMTP returns.
        /// </summary>
        public string GetEmailAddress() {
            return (m_username + "@" + m_domainIP);
        }
        /// <summary>
        /// Null until GetConnectionFolderId has run, and still null when name resolution failed
        /// there.
        /// </summary>
        public string GetPrimarySMTP() {
            return m_primarySmtp;
        }

        /// <summary>
        /// True once the binding object exists; it does not show that the server is reachable or
        /// that the credentials are accepted.
        /// </summary>
        public bool IsConnected()
        {
            return m_bConnected;
        }

        /// <summary>
        /// Performs the first real round trip and prepares the state other calls rely on. For a
        /// mailbox it fetches the message folder root and derives m_MailboxGUID from that id; for
        /// public folders it uses the public folders root and the fixed GUID PF. It then resolves
        /// the primary SMTP address, picks the versions, and returns the root id that path lookups
        /// start from. GetFolderIdByPath calls it on every lookup, so each path resolution repeats
        /// these requests.
        /// </summary>
        public string GetConnectionFolderId()
        {
            string msgFolderRootID = "";
            if (!m_bIsPublicFolder) {
                // GetWellKnownFolder throws on a failed response, so the null return below is
                // reached only when the server returns a folder whose id is empty.
                msgFolderRootID = GetWellKnownFolder(DistinguishedFolderIdNameType.msgfolderroot).FolderId.Id;
                if (string.IsNullOrEmpty(msgFolderRootID)) {
                    return null;
                }
                // The GUID comes from the bytes of the root folder id itself. IsOriginal and
                // CreateNewItem compare the GUID parsed from XML against this value.
                m_MailboxGUID = GetMailboxGUIDFromKey(msgFolderRootID);
            }
            else {
                // Public folder mode sets the GUID to the literal PF, so XML compared against it
                // must carry PF to match.
                msgFolderRootID = GetWellKnownFolder(DistinguishedFolderIdNameType.publicfoldersroot).FolderId.Id;
                m_MailboxGUID = "PF";
            }
            m_primarySmtp   = FindPrimarySMTP();
            // Read only after the request above has been made, since the binding fills
            // ServerVersionInfoValue from a response.
            m_ServerVersion = m_mailbox.ServerVersionInfoValue.Version;
            if (!string.IsNullOrEmpty(m_ServerVersion)) {
                // Major versions above 14 all request Exchange2013. Lower ones map the server's
                // version string onto the enum by name, and an empty string falls back to
                // Exchange2007. For example, MajorVersion 15 requests Exchange2013 whatever the
                // string says.
                if (m_mailbox.ServerVersionInfoValue.MajorVersion > 14) {
                    m_mailbox.RequestServerVersionValue.Version = ESWUtils.GetEnumByName<ExchangeVersionType>("Exchange2013");
                } else { 
                    m_mailbox.RequestServerVersionValue.Version = ESWUtils.GetEnumByName<ExchangeVersionType>(m_ServerVersion);
                }
            }
            else {
                m_mailbox.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007;
            }
            // verES starts as the request version. A server reporting major 8 with a minor above 2
            // (such as 8.3) gets Exchange2010 for the XML parser, while requests keep the version
            // chosen above.
            verES = m_mailbox.RequestServerVersionValue.Version;
            // set Exchange2010
            if (m_mailbox.ServerVersionInfoValue.MajorVersion == 8 && m_mailbox.ServerVersionInfoValue.MinorVersion > 2) {
                verES = ExchangeVersionType.Exchange2010;
            }
            // m_ServerVersion is now overwritten with a readable product name, so the raw string
            // used above is no longer kept.
            m_ServerVersion = eswrapper.ESWUtils.GetESProductName(m_mailbox.ServerVersionInfoValue);
            Logger.WriteLine(string.Format("ServerVersion: {0}\nMailbox GUID: {1}", m_ServerVersion, m_MailboxGUID));

            return msgFolderRootID;
        }

        /// <summary>
        /// Fetches the public folders root for a mailbox connection and renames it on the returned
        /// object only, setting class IPF so that IsSystemFolder treats it as a user folder. It
        /// returns false without any request when this manager already works on public folders, and
        /// logs and returns false when the fetch throws.
        /// </summary>
        public bool TryToGetPublicFolder(ref BaseFolderType pubFolder)
        {
            if (m_bIsPublicFolder)
            {
                return false;
            }

            try {
                pubFolder = GetWellKnownFolder(DistinguishedFolderIdNameType.publicfoldersroot);
                pubFolder.DisplayName = "Public Folder";
                pubFolder.FolderClass = "IPF";
                return true;
            }
            catch(Exception e)
            {
                Logger.WriteLine("[ERROR] Could not to get public folders");
                Logger.WriteError(e);
            }

            return false;
        }
        
        /// <summary>
        /// Requests one distinguished folder with all properties and returns the first folder of
        /// the first response message. It returns null without a request when no binding exists.
        /// Any non-success response, warnings included, throws EswException with the server's text.
        /// </summary>
        public BaseFolderType GetWellKnownFolder(DistinguishedFolderIdNameType folderType)
        {
            if (m_mailbox == null)
                return null;

            DistinguishedFolderIdType[] folderIDArray = new DistinguishedFolderIdType[1];
            folderIDArray[0] = new DistinguishedFolderIdType();

            folderIDArray[0].Id = folderType;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            GetFolderType     getFolder = new GetFolderType();
            getFolder.FolderIds   = folderIDArray;
            getFolder.FolderShape = folderShape;

            GetFolderResponseType response = m_mailbox.GetFolder(getFolder);

            FolderInfoResponseMessageType message = (FolderInfoResponseMessageType)response.ResponseMessages.Items[0];
            if (message.ResponseClass == ResponseClassType.Success)
                return ((FolderInfoResponseMessageType)response.ResponseMessages.Items[0]).Folders[0];
            else
                throw new EswException(message.MessageText);
        }

        /// <summary>
        /// Lists the direct children of a folder, system folders included. It returns null, not an
        /// empty list, when the folder has no children, and a failed response message throws
        /// EswException.
        /// </summary>
        public List<BaseFolderType> GetSubFoldersList(string parentFolderID)
        {
            List<BaseFolderType> folders = null;

            FindFolderType      findFolder = new FindFolderType();
                                findFolder.Traversal = FolderQueryTraversalType.Shallow;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
                                    folderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            findFolder.FolderShape = folderShape;

            FolderIdType parentFolder = new FolderIdType();
                         parentFolder.Id = parentFolderID;
            findFolder.ParentFolderIds = new BaseFolderIdType[1];
            findFolder.ParentFolderIds[0] = parentFolder;

            FindFolderResponseType response = m_mailbox.FindFolder(findFolder);

            // Only one parent id is sent, so one response message is expected; if there were
            // several, each later message would replace the list built from the earlier ones.
            foreach (ResponseMessageType message in response.ResponseMessages.Items)
            {
                FindFolderResponseMessageType fferm = message as FindFolderResponseMessageType;
                if (fferm.ResponseClass == ResponseClassType.Success)
                {
                    BaseFolderType[] returnedFolders = fferm.RootFolder.Folders;

                    if (returnedFolders.Length > 0)
                    {
                        folders = new List<BaseFolderType>(returnedFolders.Length);
                        foreach (BaseFolderType folder in returnedFolders)
                        {
                            folders.Add(folder);
                        }
                    }
                }
                else
                    throw new EswException(message.MessageText);
            }

            return folders;
        }

        /// <summary>
        /// Counts the items in a folder by paging through id-only results 1000 at a time until a
        /// page comes back short or empty. For 2500 items the pages hold 1000, 1000 and 500, and
        /// the third page returns 2500. For exactly 2000 items, a third, empty page ends the loop
        /// with 2000.
        /// </summary>
        public int GetItemsCntHard(string parentFolderID)
        {
            int Offset = 0, ItemsCnt = 0;
            FindItemType findItem = new FindItemType();
                         findItem.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemShape = new ItemResponseShapeType();
                                  itemShape.BaseShape = DefaultShapeNamesType.IdOnly;

            findItem.ItemShape = itemShape;

            FolderIdType parentFolder = new FolderIdType();
                         parentFolder.Id = parentFolderID;
            findItem.ParentFolderIds = new BaseFolderIdType[1];
            findItem.ParentFolderIds[0] = parentFolder;
            while (true)
            {
                IndexedPageViewType indexPage = new IndexedPageViewType();
                indexPage.BasePoint = IndexBasePointType.Beginning;
                indexPage.MaxEntriesReturned = 1000;
                indexPage.MaxEntriesReturnedSpecified = true;
                indexPage.Offset = Offset;

                // The same request object is reused; only the page view, with its advanced offset,
                // is replaced on each pass.
                findItem.Item = indexPage;
                FindItemResponseType response = m_mailbox.FindItem(findItem);

                foreach (ResponseMessageType message in response.ResponseMessages.Items)
                {
                    FindItemResponseMessageType firm = (FindItemResponseMessageType)message;
                    if (firm.ResponseClass == ResponseClassType.Success)
                    {
                        ArrayOfRealItemsType items = (ArrayOfRealItemsType)firm.RootFolder.Item;
                        if (items.Items != null)
                        {
                            ItemsCnt += items.Items.Length;
                        }
                        // A page shorter than MaxEntriesReturned means the end was reached, so the
                        // method returns from inside the message loop.
                        if (items.Items == null || items.Items.Length < indexPage.MaxEntriesReturned)
                            return ItemsCnt;
                    }
                    else {
                        throw new EswException(message.MessageText);
                    }
                }
                Offset += indexPage.MaxEntriesReturned;
            }
        }
        /// <summary>
        /// Returns one page of items from a folder: count entries starting at offset, with the
        /// light set of extended properties added. Subject, class, display-to and creation time are
        /// then copied from those extended properties onto the item fields, replacing whatever the
        /// default shape filled in. It returns null when the page is empty.
        /// </summary>
        public List<ItemType> FindItems(string parentFolderID, int count = 1000, int offset = 0)
        {
            List<ItemType> items = null;

            FindItemType findItem = new FindItemType();
            findItem.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemShape = new ItemResponseShapeType();
            itemShape.BaseShape = DefaultShapeNamesType.Default;

            findItem.ItemShape = itemShape;

            IndexedPageViewType indexPage = new IndexedPageViewType();
            indexPage.BasePoint = IndexBasePointType.Beginning;
            indexPage.MaxEntriesReturned = count;
            indexPage.MaxEntriesReturnedSpecified = true;
            indexPage.Offset = offset;
            findItem.Item = indexPage;

            FolderIdType parentFolder = new FolderIdType();
            parentFolder.Id = parentFolderID;
            findItem.ParentFolderIds = new BaseFolderIdType[1];
            findItem.ParentFolderIds[0] = parentFolder;

            findItem.ItemShape.AdditionalProperties = GetAllPathToExtFldArrayLight();

            FindItemResponseType response = m_mailbox.FindItem(findItem);

            foreach (ResponseMessageType message in response.ResponseMessages.Items)
            {
                FindItemResponseMessageType firm = (FindItemResponseMessageType)message;
                if (firm.ResponseClass == ResponseClassType.Success)
                {
                    ArrayOfRealItemsType itemsReturned = (ArrayOfRealItemsType)firm.RootFolder.Item;
                    if (itemsReturned.Items != null)
                    {
                        items = new List<ItemType>(itemsReturned.Items.Length);
                        for (int i = 0; i < itemsReturned.Items.Length; i++)
                        {
                            ItemType it = itemsReturned.Items[i];
                            // A missing property becomes an empty string. The tags looked up here
                            // are the ones requested in GetAllPathToExtFldArrayLight, so they must
                            // stay in that list.
                            ExtendedPropertyType prop = null;
                            //PidTagMessageClass
                            prop = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 26);
                            it.ItemClass   = (prop == null) ? "" : (string)prop.Item;
                            //PidTagSubject
                            prop = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 55);
                            it.Subject     = (prop == null) ? "" : (string)prop.Item;
                            //PidTagDisplayTo
                            prop = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 3588);
                            it.DisplayTo   = (prop == null) ? "" : (string)prop.Item;
                            //PidTagCreationTime
                            prop = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 12295);
                            it.DateTimeCreated = DateTime.Parse((prop == null) ? "" : (string)prop.Item);
                            items.Add(it);
                        }
                    }
                }
                else
                    throw new EswException(message.MessageText);
            }
            return items;
        }
        
        /// <summary>
        /// Counts the direct children of a folder that IsSystemFolder does not flag, summing over
        /// the response messages. It returns 0 when there are no children and throws EswException
        /// on a failed message.
        /// </summary>
        public int GetSubCnt(string parentFolderID)
        {
            FindFolderType      findFolder = new FindFolderType();
                                findFolder.Traversal = FolderQueryTraversalType.Shallow;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
                                    folderShape.BaseShape = DefaultShapeNamesType.IdOnly;

            findFolder.FolderShape = folderShape;

            FolderIdType parentFolder = new FolderIdType();
            parentFolder.Id = parentFolderID;
            findFolder.ParentFolderIds = new BaseFolderIdType[1];
            findFolder.ParentFolderIds[0] = parentFolder;

            FindFolderResponseType response = m_mailbox.FindFolder(findFolder);

            int folderCnt = 0;
            foreach (ResponseMessageType message in response.ResponseMessages.Items)
            {
                FindFolderResponseMessageType fferm = message as FindFolderResponseMessageType;
                if (fferm.ResponseClass == ResponseClassType.Success)
                {
                    BaseFolderType[] returnedFolders = fferm.RootFolder.Folders;

                    if (returnedFolders.Length > 0)
                    {
                        List<BaseFolderType> folders = new List<BaseFolderType>(returnedFolders.Length);
                        foreach (BaseFolderType folder in returnedFolders)
                        {
                            if (IsSystemFolder(folder))
                                continue;
                            folderCnt++;
                        }
                    }
                }
                else
                    throw new EswException(message.MessageText);
            }
            return folderCnt;
        }

        /// <summary>
        /// Fills folderCnt for every entry with a single FindFolder call that carries all the
        /// entries' ids as parents. Response messages are matched to entries purely by position, so
        /// message k updates entList[k]. For example, if A has 3 user folders and 1 system folder
        /// as children and B has none, A gets 3 and B gets 0.
        /// </summary>
        public void UpdateSubFoldersCnt(ref List<EntityInfo> entList)
        {
            FindFolderType      findFolder = new FindFolderType();
                                findFolder.Traversal = FolderQueryTraversalType.Shallow;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
                                    folderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            findFolder.FolderShape = folderShape;

            FolderIdType[] folderIdArr = new FolderIdType[entList.Count];

            for (int id=0; id < entList.Count; id++) // Make array of proents
            {
                folderIdArr[id] = new FolderIdType();
                folderIdArr[id].Id = entList[id].ID.EWSid;
            }
            findFolder.ParentFolderIds = folderIdArr;

            FindFolderResponseType response = m_mailbox.FindFolder(findFolder);

            int parentID = 0, folderCnt = 0;
            foreach (ResponseMessageType message in response.ResponseMessages.Items)
            {
                FindFolderResponseMessageType fferm = message as FindFolderResponseMessageType;
                if (fferm.ResponseClass == ResponseClassType.Success)
                {
                    // Reset for each message so that each parent starts counting from zero.
                    folderCnt = 0;
                    BaseFolderType[] returnedFolders = fferm.RootFolder.Folders;

                    if (returnedFolders.Length > 0)
                    {
                        foreach (BaseFolderType folder in returnedFolders)
                        {
                            if (IsSystemFolder(folder))
                                continue;
                            folderCnt++;
                        }
                    }
                    // The index moves only on success. A failed message throws before any later
                    // entry is touched, leaving the earlier entries already updated.
                    entList[parentID++].folderCnt = folderCnt;
                }
                else
                    throw new EswException(message.MessageText);
            }
        }
        /// <summary>
        /// Fetches one item by id with all properties plus the full extended property list. It
        /// returns null when the first response message is not an item-info message, and throws
        /// EswException when that message failed or held no items.
        /// </summary>
        public ItemType GetItem(string itemID)
        {
            ItemType item = new ItemType();
            item.ItemId = new ItemIdType();
            item.ItemId.Id = itemID;

            GetItemType getItem = new GetItemType();
            getItem.ItemShape = new ItemResponseShapeType();
            getItem.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

            getItem.ItemIds = new ItemIdType[1];
            getItem.ItemIds[0] = item.ItemId;
            // Add custom properties
            getItem.ItemShape.AdditionalProperties = GetAllPathToExtFldArrayFull();

            GetItemResponseType response = m_mailbox.GetItem(getItem);

            ItemInfoResponseMessageType message = (response.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
            if (message != null) {
                if ((message.ResponseClass == ResponseClassType.Success) && (message.Items.Items != null) && message.Items.Items.Length > 0)
                    item = message.Items.Items[0];
                else
                    throw new EswException(message.MessageText);
            }
            else
                return null;

            return item;
        }
        /// <summary>
        /// Collects the full attachments of an item. When the passed item has no attachment list,
        /// it is first fetched again with all properties. Each listed attachment is then loaded
        /// separately through GetAttachment; entries that come back null are dropped, and the
        /// ContentId from the listing is copied onto the loaded copy. It returns null when the item
        /// has no attachments.
        /// </summary>
        public List<AttachmentType>  FindAttachments(ItemType item)
        {
            ItemType resultItem = item;
            if (resultItem.Attachments == null) {
                GetItemType getItem = new GetItemType();
                getItem.ItemShape = new ItemResponseShapeType();
                getItem.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

                getItem.ItemIds = new ItemIdType[1];
                getItem.ItemIds[0] = resultItem.ItemId;
             
                GetItemResponseType response = m_mailbox.GetItem(getItem);

                ItemInfoResponseMessageType message = (response.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
                if (message != null)
                {
                    if ((message.ResponseClass == ResponseClassType.Success) && (message.Items.Items != null) && message.Items.Items.Length > 0)
                        resultItem = message.Items.Items[0];
                    else
                        throw new EswException(message.MessageText);
                }
                else
                    return null;
            }
            
            // Still null after the fetch means the item carries no attachments.
            if (resultItem.Attachments == null)
                return null;

            AttachmentType[]          itemAttachments = resultItem.Attachments;
            List<AttachmentType> attachlist = new List<AttachmentType>(itemAttachments.Length);
            for (int i = 0; i < itemAttachments.Length; i++)
            {
                AttachmentType attach = GetAttachment(itemAttachments[i].AttachmentId);
                if (attach != null)
                {
                    // The ContentId is taken from the listing rather than from the separately
                    // loaded attachment.
                    attach.ContentId = itemAttachments[i].ContentId;
                    attachlist.Add(attach);
                }
            }
            return attachlist;
        }
        /// <summary>
        /// Loads one attachment with the full extended property list. Every failure path returns
        /// null instead of throwing, which is why FindAttachments checks for null.
        /// </summary>
        public AttachmentType    GetAttachment(AttachmentIdType AttachID)
        {
            GetAttachmentType getAttachment        = new GetAttachmentType();
            RequestAttachmentIdType[] attachmentIdArr = new RequestAttachmentIdType[1];
            attachmentIdArr[0] = new RequestAttachmentIdType();
            attachmentIdArr[0].Id = AttachID.Id;
            getAttachment.AttachmentIds = attachmentIdArr;

            getAttachment.AttachmentShape   = new AttachmentResponseShapeType();
            PathToExtendedFieldType[] fullprops = GetAllPathToExtFldArrayFull();
            getAttachment.AttachmentShape.AdditionalProperties = fullprops;

            GetAttachmentResponseType response = m_mailbox.GetAttachment(getAttachment);

            AttachmentInfoResponseMessageType message = (response.ResponseMessages.Items[0] as AttachmentInfoResponseMessageType);
            if (message != null && message.ResponseClass == ResponseClassType.Success && message.Attachments != null && message.Attachments.Length > 0)
                return (message.Attachments[0]);

            return null;
        }

        /// <summary>
        /// Only file attachments carry raw bytes; item attachments and any other kind yield null.
        /// </summary>
        public byte[] GetAttachmentContent(AttachmentType attach)
        {
            if (attach is FileAttachmentType)
            {
                FileAttachmentType fileAtt = attach as FileAttachmentType;
                return fileAtt.Content;
            }
            return null;
        }

        /// <summary>
        /// Tells whether the XML came from this mailbox by comparing the GUID the parser extracts
        /// with m_MailboxGUID, so it only gives a meaningful result after GetConnectionFolderId has
        /// run. The parser is always given Exchange2013 here, not verES.
        /// </summary>
        public bool IsOriginal(string inXML)
        {
            XmlItemParser parser = new XmlItemParser(inXML, this, ExchangeVersionType.Exchange2013);
            string mbGUID = parser.GetMailboxGUID();
            if (mbGUID != m_MailboxGUID) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports one item from XML into destFolder and returns it. The parser output is created
        /// with SaveOnly. When the server refuses the item type in that folder, the item is created
        /// in the matching well-known folder instead and moved to destFolder after its attachments
        /// are added. Attachments go out one request each, and any failure deletes the new item
        /// before throwing. With bNeedItem the stored item is fetched back; otherwise the parser's
        /// item object is returned.
        /// </summary>
        public ItemType CreateNewItem(string inXML, string destFolder, bool bCheckGUID = false, bool bNeedItem = false)
        {
            XmlItemParser parser = new XmlItemParser(inXML, this, verES);
            // The check is skipped entirely when the static flag is off, even if the caller asked
            // for it.
            if (bCheckGUID && m_IsThrowMailboxMismatchException) {
                string curMBGUID = parser.GetMailboxGUID();
                if (curMBGUID != m_MailboxGUID)
                    throw new EswMailboxMismatchException("Mismatch mailboxes");
            }
            try {
                bool isMovedItem = false;
                string itemID = string.Empty;
                string itemChangeKey = string.Empty;

                ItemType newItem = parser.GetItem();

                // Calendar items may have their time zone ids replaced by UTC before creation; see
                // CheckTimeZoneCompability.
                CheckTimeZoneCompability(ref newItem);
                FolderIdType destFolderID = new FolderIdType();
                destFolderID.Id = destFolder;
                // get result
                BaseResponseMessageType itemResponse    = __CreateItem(newItem, destFolderID);
                ResponseMessageType    responseMessage = itemResponse.ResponseMessages.Items[0];
                if (responseMessage.ResponseClass != ResponseClassType.Success)
                {
                    // Only these four refusal codes lead to a retry, and each maps to a well-known
                    // folder: a task aimed at a mail folder goes to tasks, and a post item goes to
                    // drafts. Because of this condition, the switch default cannot be reached.
                    if (responseMessage.ResponseCode == ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder
                    || responseMessage.ResponseCode == ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder
                    || responseMessage.ResponseCode == ResponseCodeType.ErrorCannotCreateContactInNonContactFolder
                    || responseMessage.ResponseCode == ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder)
                    {
                        DistinguishedFolderIdType inFlderId = new DistinguishedFolderIdType();
                        inFlderId.Id = DistinguishedFolderIdNameType.calendar;
                        switch (responseMessage.ResponseCode)
                        {
                            case ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder:
                                inFlderId.Id = DistinguishedFolderIdNameType.calendar;
                                break;
                            case ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder:
                                inFlderId.Id = DistinguishedFolderIdNameType.tasks;
                                break;
                            case ResponseCodeType.ErrorCannotCreateContactInNonContactFolder:
                                inFlderId.Id = DistinguishedFolderIdNameType.contacts;
                                break;
                            case ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder:
                                inFlderId.Id = DistinguishedFolderIdNameType.drafts;
                                break;
                            default:
                                return null;
                        }
                        itemResponse = __CreateItem(newItem, inFlderId);
                        responseMessage = itemResponse.ResponseMessages.Items[0];

                        // Marks the item for the later move into the real destination, which
                        // happens once its attachments exist.
                        isMovedItem = true;                        
                    }
                    // A second failure, or any other first failure, is turned into a typed
                    // exception by GetException.
                    if (responseMessage.ResponseClass != ResponseClassType.Success)
                        throw GetException(responseMessage);
                }
                ItemInfoResponseMessageType messg = responseMessage as ItemInfoResponseMessageType;
                // One item was sent, so at most one is expected back; the loop keeps the id and
                // change key of the last one returned.
                foreach (ItemType itemTp in messg.Items.Items)
                {
                    itemID            = itemTp.ItemId.Id;
                    itemChangeKey     = itemTp.ItemId.ChangeKey;
                }
                AttachmentType[] attachments = parser.GetAttachments();
                if (attachments != null)
                {
                    CreateAttachmentType createAtt = new CreateAttachmentType();
                    createAtt.ParentItemId         = new ItemIdType();
                    createAtt.ParentItemId.Id      = itemID;
                    // The request holds a single slot that is refilled for each attachment, so
                    // every attachment goes to the server in its own call.
                    createAtt.Attachments          = new AttachmentType[1];
                    foreach (AttachmentType attach in attachments)
                    {
                        createAtt.Attachments[0] = attach;
                        try
                        {
                            CreateAttachmentResponseType attResponse = m_mailbox.CreateAttachment(createAtt);
                            for (int j = 0; j < attResponse.ResponseMessages.Items.Length; j++ )
                            {
                                ResponseMessageType attMessage = attResponse.ResponseMessages.Items[j];
                                if (attMessage.ResponseClass != ResponseClassType.Success)
                                {
                                    string strTmp = string.Format("Create attachment error: {0} Name: {1} Item: {2}", attMessage.MessageText, createAtt.Attachments[j].Name, newItem.Subject);
                                    Logger.WriteLine(strTmp);

                                    // The new item is hard-deleted before the exception is raised.
                                    DeleteItem(itemID);
                                    Logger.WriteLine(string.Format("Item deleted: \"{0}\"",newItem.Subject));
                                    throw GetException(attResponse.ResponseMessages.Items[j]);
                                }
                                if (j == attResponse.ResponseMessages.Items.Length - 1)
                                {
                                    AttachmentInfoResponseMessageType attInfo = attResponse.ResponseMessages.Items[0] as AttachmentInfoResponseMessageType;
                                    string attachmentChangeKey = attInfo.Attachments[0].AttachmentId.RootItemChangeKey;
                                }
                            }
                        }
                        catch (EswException)
                        {
                            // An EswException from the failure branch above passes through
                            // unchanged, since the item was already deleted there; otherwise the
                            // general catch below would delete it again.
                            throw;
                        }
                        catch(Exception e)
                        {
                            // Any other error deletes the item and is wrapped as
                            // EswBadItemException, keeping the original as inner exception.
                            DeleteItem(itemID);
                            Logger.WriteLine(string.Format("Item deleted: \"{0}\"", newItem.Subject));
                            throw new EswBadItemException(e.Message, e);
                        }

                    }
                }
                // Fetched here by the id from creation; when the item is moved below, it is
                // fetched again under its new id.
                if (bNeedItem) {
                    newItem = GetItem(itemID);
                }
                // Move Item in case where can`t create Item in Note/Calendar/... in parent folder
                if (isMovedItem)
                {
                    // The move uses the id from the creation response, and __MoveItem asks the
                    // server to return the item's new id.
                    itemResponse = __MoveItem((itemResponse.ResponseMessages.Items[0] as ItemInfoResponseMessageType).Items.Items[0].ItemId, destFolderID);
                    responseMessage = itemResponse.ResponseMessages.Items[0];
                    if (responseMessage.ResponseClass != ResponseClassType.Success) {
                        // A failed move hard-deletes the item from the well-known folder before
                        // throwing.
                        DeleteItem(itemID);
                        throw GetException(responseMessage);
                    }


                    if (bNeedItem) {
                        ItemInfoResponseMessageType itemInfo = responseMessage as ItemInfoResponseMessageType;
                        // When the move response carries no item, the moved copy is searched for
                        // in destFolder by creation time, subject and, if set, received time.
                        if (itemInfo.Items.Items != null) {
                            ItemType movedItem = itemInfo.Items.Items[0];
                            itemID = movedItem.ItemId.Id;
                        }
                        else {
                            ItemIdType movedItemId = FindOneItem(destFolderID.Id, newItem);
                            if (movedItemId == null) {
                                throw new EswException("Can`t find item after MoveTo()");
                            }
                            itemID = movedItemId.Id;
                        }
                        newItem = GetItem(itemID);
                    }
                }
                return newItem;
            }
            catch (Exception) {
                throw;
            }
            finally
            {
                // When the process working set exceeds 500L*1024*1024 bytes (524,288,000), a full
                // collection is forced after the import, whether it succeeded or failed.
                parser = null;
                long workingSet = Process.GetCurrentProcess().WorkingSet64;
                if(workingSet > 500L*1024*1024)
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Hard-deletes one item without sending meeting cancellations, covering all task
        /// occurrences. Only Error messages throw; a Warning counts as success, and true is the
        /// only value returned.
        /// </summary>
        public bool DeleteItem(string ItemId)
        {
            DeleteItemType deleteItem = new DeleteItemType();
            deleteItem.DeleteType = DisposalType.HardDelete;

            ItemIdType[] itemIDarr = new ItemIdType[1];
            itemIDarr[0] = new ItemIdType();
            itemIDarr[0].Id = ItemId;
            deleteItem.ItemIds = itemIDarr;
            deleteItem.SendMeetingCancellations = CalendarItemCreateOrDeleteOperationType.SendToNone;
            deleteItem.SendMeetingCancellationsSpecified = true;
            deleteItem.AffectedTaskOccurrences = AffectedTaskOccurrencesType.AllOccurrences;
            deleteItem.AffectedTaskOccurrencesSpecified = true;

            DeleteItemResponseType response = m_mailbox.DeleteItem(deleteItem);

            ResponseMessageType[] respose_messages = response.ResponseMessages.Items;
            foreach (ResponseMessageType message in respose_messages)
            {
                if (message.ResponseClass == ResponseClassType.Error)
                    throw new EswException(message.MessageText); 
            }
            return true;
        }

        /// <summary>
        /// Creates a folder of class type under destFolderId and returns its id. The display name
        /// is the given name trimmed of spaces. While the server answers ErrorFolderExists, the
        /// name is retried as name(1), name(2) and so on, built from the untrimmed name. On success
        /// the name actually used is written back through folderName, so if Inbox is taken the
        /// caller gets back Inbox(1). Any other error throws EswCreateFolderException.
        /// </summary>
        public string CreateFolder(string destFolderId, ref string folderName, string type)
        {
            FolderType folder     = new FolderType();
            folder.DisplayName    = folderName.Trim(new char[] { ' ' });
            folder.FolderClass    = type;

            TargetFolderIdType target = new TargetFolderIdType();
            
            FolderIdType folderIDType = new FolderIdType();
            folderIDType.Id = destFolderId;
            target.Item = folderIDType;

            CreateFolderType    createFolder = new CreateFolderType();
            createFolder.Folders             = new FolderType[] {folder};
            createFolder.ParentFolderId      = target;

            int folderNameAmount = 0;

            // Loops until a create succeeds or a non-duplicate error throws. The counter only
            // grows, so each retry asks for a new suffix.
            while (true)
            {
                CreateFolderResponseType response = m_mailbox.CreateFolder(createFolder);

                ResponseMessageType[] respose_messages = response.ResponseMessages.Items;
                foreach (ResponseMessageType message in respose_messages)
                {
                    FolderInfoResponseMessageType fmessg = message as FolderInfoResponseMessageType;
                    if (fmessg.ResponseClass == ResponseClassType.Error)
                    {
                        Logger.WriteError(folder, fmessg.MessageText);
                        if (fmessg.ResponseCode != ResponseCodeType.ErrorFolderExists)
                        {
                            throw new EswCreateFolderException(fmessg.MessageText);
                        }

                        folder.DisplayName = string.Format("{0}({1})", folderName, ++folderNameAmount);
                    }
                    else
                    {
                        folderName = folder.DisplayName;
                        return fmessg.Folders[0].FolderId.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Hard-deletes a folder; as in DeleteItem, only Error messages throw.
        /// </summary>
        public bool DeleteFolder(string folderID)
        {
            DeleteFolderType deleteFolder = new DeleteFolderType();            
            deleteFolder.DeleteType = DisposalType.HardDelete;
            FolderIdType[] folderIDarr = new FolderIdType[1];
            folderIDarr[0] = new FolderIdType();

            folderIDarr[0].Id = folderID;
            deleteFolder.FolderIds = folderIDarr;           
            DeleteFolderResponseType response = m_mailbox.DeleteFolder(deleteFolder);

            ResponseMessageType[] respose_messages = response.ResponseMessages.Items;
            foreach (ResponseMessageType message in respose_messages)
            {
                if (message.ResponseClass == ResponseClassType.Error)
                    throw new EswException(message.MessageText);
            }
            return true;
        }

        /// <summary>
        /// Renames a folder through UpdateFolder. GetFullFolderID first fetches the folder's
        /// current change key and places it in the id the update targets. Only the first response
        /// message is checked, and an Error there throws EswEditFolderException.
        /// </summary>
        public bool RenameFolder(string EWSid, string newName)
        {
            FolderIdType folderID = GetFullFolderID(EWSid);

            FolderChangeType change = new FolderChangeType();
            change.Item = folderID;

            SetFolderFieldType setField   = new SetFolderFieldType();

            PathToUnindexedFieldType pathToFolderElement = new PathToUnindexedFieldType();
            pathToFolderElement.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderType folderForUpdate    = new FolderType();
            folderForUpdate.DisplayName   = newName;

            // Item names the field to set, and Item1 carries a folder object holding the new
            // value.
            setField.Item                 = pathToFolderElement;
            setField.Item1                = folderForUpdate;

            change.Updates                = new FolderChangeDescriptionType[] { setField };

            UpdateFolderType updateFolder = new UpdateFolderType();
            updateFolder.FolderChanges    = new FolderChangeType[] { change };

            UpdateFolderResponseType response         = m_mailbox.UpdateFolder(updateFolder);
            ArrayOfResponseMessagesType responseMessag = response.ResponseMessages;
            ResponseMessageType[]       messages       = responseMessag.Items;

            if (messages[0].ResponseClass == ResponseClassType.Error)
                throw new EswEditFolderException(messages[0].MessageText);

            return true;
        }

        /// <summary>
        /// Fetches the item with GetItem and turns it into this library's XML form, with this
        /// manager passed along to XmlCreator.
        /// </summary>
        public string CreateItemXml(string itemID)
        {
            ItemType item = GetItem(itemID);
            XmlCreator creator = new XmlCreator();
            return creator.CreateXml(item, this);
        }

        /// <summary>
        /// Reads the item path stored in the XML and returns the id of the matching folder,
        /// creating any missing folders on the way. Unlike in CreateNewItem, the parser gets no
        /// manager here.
        /// </summary>
        public string CreateItemPath(string inXML)
        {
            XmlItemParser parser = new XmlItemParser(inXML, null, ExchangeVersionType.Exchange2013);
            string szFolderPath = parser.GetItemPath();
            return GetFolderIdByPath(szFolderPath);
        }

        /// <summary>
        /// Null before GetConnectionFolderId runs, and PF in public folder mode.
        /// </summary>
        public string MailboxGUID { 
            get { return m_MailboxGUID; } 
        }
        /// <summary>
        /// Set at construction. It selects the public folders root in GetConnectionFolderId and
        /// makes TryToGetPublicFolder return false.
        /// </summary>
        private bool m_bIsPublicFolder
        {
            get;
            set;
        }
        private bool m_bConnected
        {
            get;
            set;
        }
        private string m_domainIP
        {
            get;
            set;
        }
        private string m_domainName
        {
            get;
            set;
        }
        private string m_username
        {
            get;
            set;
        }
        private string m_password
        {
            get;
            set;
        }
        private string m_smtp
        {
            get;
            set;
        }
        private string m_primarySmtp
        {
            get;
            set;
        }
        private string m_MailboxGUID
        {
            get;
            set;
        }
        private string m_ServerVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Static, so every instance shares it; only CreateNewItem reads it.
        /// </summary>
        private static bool m_IsThrowMailboxMismatchException
        {
            get;
            set;
        }
        
        
        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors, for
        /// example no name mismatch and no untrusted chain.
        /// </summary>
        private static bool CertificateValidationCallBack(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        /// <summary>
        /// Resolves the login name with full contact data and returns the address of the resolution
        /// whose mailbox name matches it, ignoring case. Without a match it logs and takes the
        /// first resolution. Any exception, including one caused by an empty result, is logged and
        /// yields null.
        /// </summary>
        private string FindPrimarySMTP()
        {
            try
            {
                ResolveNamesType execute = new ResolveNamesType();
                execute.ReturnFullContactData = true;
                execute.UnresolvedEntry = m_username;

                ResolveNamesResponseType response = m_mailbox.ResolveNames(execute);
                ResolveNamesResponseMessageType namesMessage = (ResolveNamesResponseMessageType)response.ResponseMessages.Items[0];

                foreach (ResolutionType resolution in namesMessage.ResolutionSet.Resolution)
                {
                    if (string.Compare(m_username, resolution.Mailbox.Name, true) == 0)
                        return (resolution.Mailbox.EmailAddress);
                }
                Logger.WriteLine("!!! DIDNT MATCH USERNAME AND SMTP ADDRESS !!!");

                return (namesMessage.ResolutionSet.Resolution[0].Mailbox.EmailAddress);
            }
            catch (Exception e)
            {
                Logger.WriteLine("GetPrimarySMTP() Failed!");
                Logger.WriteError(e);
                return (null);
            }
        }

        
        /// <summary>
        /// Builds the binding once; a later call with a binding already present returns true at
        /// once. No request is made here, so wrong credentials only surface on the first call to
        /// the server. The initial request version, Exchange2007_SP1, holds until
        /// GetConnectionFolderId replaces it.
        /// </summary>
        private bool ConnectToMailBox(bool bDefaultCredential=false)
        {
            try
            {
                if (m_mailbox != null)
                    return true;
                m_mailbox = new ExchangeServiceBinding();
                // set exchange version
                m_mailbox.RequestServerVersionValue = new RequestServerVersion();
                m_mailbox.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
                // get connection
                if (bDefaultCredential == false)
                {
                    // The credential domain is domainIP, while the URL below uses m_domainName;
                    // the two differ only when a domain name was passed.
                    m_mailbox.Credentials = new NetworkCredential(m_username, m_password, m_domainIP);
                }
                else
                {
                    m_mailbox.UseDefaultCredentials = bDefaultCredential;
                }

                // The service endpoint is the fixed /ews/Exchange.asmx path on m_domainName, over
                // HTTPS.
                m_mailbox.Url = "https://" + m_domainName + "/ews/Exchange.asmx";
                // get item with impersonation
                if (!string.IsNullOrEmpty(m_smtp)) 
                {
                    // With an smtp address set, every request impersonates that mailbox by its
                    // primary SMTP address, so the login account acts on its behalf.
                    m_mailbox.ExchangeImpersonation = new ExchangeImpersonationType();
                    m_mailbox.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
                    m_mailbox.ExchangeImpersonation.ConnectingSID.Item = m_smtp;
                    m_mailbox.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
                }
                return true;
            }
            catch(Exception e)
            {
                // The error is traced and rethrown, so construction fails rather than returning
                // false.
                System.Diagnostics.Trace.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Decodes the base64 folder id and, starting at byte 4, appends each non-zero byte as one
        /// character until 36 characters are collected, skipping zero bytes in between. Each byte
        /// is decoded with Encoding.Default, so for bytes above 127 the result depends on the
        /// system code page.
        /// </summary>
        private string GetMailboxGUIDFromKey(string id)
        {
            byte[] bin_id = Convert.FromBase64String(id);

            string KeyString = "";
            int DataLength = 36;
            int PosData = 4;
            int Peek = 0;

            while (DataLength > 0)
            {
                if (bin_id[PosData + Peek] != '\0')
                {
                    KeyString += Encoding.Default.GetString(bin_id, PosData + Peek, 1);
                    DataLength--;
                }
                Peek++;
            }
            return KeyString;
        }

        /// <summary>
        /// Builds a CreateItem request for a single item in destFolder with SaveOnly, so the item
        /// is stored and not sent. destFolder may be a normal or a distinguished folder id, which
        /// is how CreateNewItem retries in the well-known folders.
        /// </summary>
        private CreateItemResponseType __CreateItem(ItemType newItem, BaseFolderIdType destFolder)
        {
            CreateItemType createItemReq          = new CreateItemType();
            createItemReq.SavedItemFolderId       = new TargetFolderIdType();
            createItemReq.SavedItemFolderId.Item  = destFolder;
            createItemReq.MessageDisposition      = MessageDispositionType.SaveOnly;
            createItemReq.MessageDispositionSpecified = true;
            createItemReq.Items                   = new NonEmptyArrayOfAllItemsType();
            createItemReq.Items.Items             = new ItemType[1];
            createItemReq.Items.Items[0]          = newItem;
            // Do not send invitations to attendees for imported items
            createItemReq.SendMeetingInvitations      = CalendarItemCreateOrDeleteOperationType.SendToNone;
            createItemReq.SendMeetingInvitationsSpecified = true;
            return m_mailbox.CreateItem(createItemReq);
        }

        /// <summary>
        /// Moves one item and asks the server to return its new id, which CreateNewItem reads from
        /// the response.
        /// </summary>
        private BaseResponseMessageType __MoveItem(ItemIdType itemId, BaseFolderIdType destFolder)
        {
            MoveItemType moveItem = new MoveItemType();
            moveItem.ItemIds = new BaseItemIdType[1];
            moveItem.ItemIds[0] = itemId;
            moveItem.ReturnNewItemIds = true;
            moveItem.ToFolderId = new TargetFolderIdType();
            moveItem.ToFolderId.Item = destFolder;
            return m_mailbox.MoveItem(moveItem);
        }

        /// <summary>
        /// Copies one item. Any non-success message, warnings included, is traced and makes the
        /// result false instead of raising an exception.
        /// </summary>
        private bool CopyItemTo(ItemIdType item, FolderIdType toFolder)
        {
            CopyItemType copyItem = new CopyItemType();
            copyItem.ItemIds = new ItemIdType[1];
            copyItem.ItemIds[0] = item;
            copyItem.ToFolderId = new TargetFolderIdType();
            copyItem.ToFolderId.Item = toFolder;
            CopyItemResponseType response = m_mailbox.CopyItem(copyItem);
            ArrayOfResponseMessagesType respMessag = response.ResponseMessages;
            ResponseMessageType[] messages = respMessag.Items;

            foreach (ResponseMessageType message in messages)
            {
                if (message.ResponseClass != ResponseClassType.Success)
                {
                    System.Diagnostics.Trace.WriteLine(message.MessageText);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies one folder. Unlike CopyItemTo, it throws EswException on Error and treats
        /// warnings as success.
        /// </summary>
        private bool CopyFolderTo(FolderIdType srcFolder, FolderIdType toFolder)
        {
            CopyFolderType copyFolder = new CopyFolderType();
            copyFolder.FolderIds = new FolderIdType[1];
            copyFolder.FolderIds[0] = srcFolder;
            copyFolder.ToFolderId = new TargetFolderIdType();
            copyFolder.ToFolderId.Item = toFolder;

            CopyFolderResponseType response = m_mailbox.CopyFolder(copyFolder);
            ArrayOfResponseMessagesType respMessag = response.ResponseMessages;
            ResponseMessageType[] messages = respMessag.Items;

            foreach (ResponseMessageType message in messages)
            {
                if (message.ResponseClass == ResponseClassType.Error)
                    throw new EswException(message.MessageText);
            }

            return true;
        }

        /// <summary>
        /// Extended properties requested by GetItem and GetAttachment: ten by tag number and ten by
        /// property set GUID plus numeric id. The array is built anew on each call.
        /// </summary>
        private PathToExtendedFieldType[] GetAllPathToExtFldArrayFull()
        {
            PathToExtendedFieldType[] addProps = new PathToExtendedFieldType[] { 
            GetPathToExtFld(4105, MapiPropertyTypeType.Binary),
            GetPathToExtFld(3615, MapiPropertyTypeType.Boolean),
            GetPathToExtFld(16, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(50, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(72, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(78, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(85, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(3591, MapiPropertyTypeType.Integer),
            GetPathToExtFld(4224, MapiPropertyTypeType.Integer),
            GetPathToExtFld(3098, MapiPropertyTypeType.String),
            GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 34560, MapiPropertyTypeType.String),
            GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 34566, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 34568, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 34567, MapiPropertyTypeType.Integer),
            GetPathToExtFld("00062008-0000-0000-C000-000000000046", 34105, MapiPropertyTypeType.StringArray),
            GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 35584, MapiPropertyTypeType.Integer),
            GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 35586, MapiPropertyTypeType.Integer),
            GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 35587, MapiPropertyTypeType.Integer),
            GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 35588, MapiPropertyTypeType.Integer),
            GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 35589, MapiPropertyTypeType.Integer) };
            return addProps;
        }

        /// <summary>
        /// Smaller list used by FindItems paging. It holds the four tags whose values FindItems
        /// copies onto subject, class, display-to and creation time, and must keep them for that
        /// copying to work.
        /// </summary>
        private PathToExtendedFieldType[] GetAllPathToExtFldArrayLight()
        {
            PathToExtendedFieldType[] addProps = new PathToExtendedFieldType[] {
            GetPathToExtFld(16, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(72, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(78, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(85, MapiPropertyTypeType.SystemTime),
            GetPathToExtFld(3591, MapiPropertyTypeType.Integer),
            GetPathToExtFld(4224, MapiPropertyTypeType.Integer),
            GetPathToExtFld(3098, MapiPropertyTypeType.String),
            //PidTagMessageClass
            GetPathToExtFld(26, MapiPropertyTypeType.String),
            //PidTagSubject
            GetPathToExtFld(55, MapiPropertyTypeType.String),
            //PidTagDisplayTo
            GetPathToExtFld(3588, MapiPropertyTypeType.String),
            //PidTagCreationTime
            GetPathToExtFld(12295, MapiPropertyTypeType.SystemTime)
            };
            return addProps;
        }

        /// <summary>
        /// Tag form: the tag number becomes its decimal string, so 26 is sent as PropertyTag 26.
        /// </summary>
        PathToExtendedFieldType GetPathToExtFld(int tag, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType(){ 
                PropertyTag  = Convert.ToString(tag), 
                PropertyType = type 
            };
        }

        /// <summary>
        /// Named form, for properties identified by a property set GUID and a name.
        /// </summary>
        PathToExtendedFieldType GetPathToExtFld(string guid, string name, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType(){
                PropertySetId   = guid,
                PropertyName    = name,
                PropertyType    = type
            };
        }

        /// <summary>
        /// Numeric-id form. PropertyIdSpecified must be set, or the XML serializer leaves
        /// PropertyId out of the request.
        /// </summary>
        PathToExtendedFieldType GetPathToExtFld(string guid, int id, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType(){
                PropertySetId   = guid,
                PropertyId      = id,
                PropertyIdSpecified = true,
                PropertyType = type
            };
        }

        /// <summary>
        /// Turns a bare folder id into one carrying its current change key by fetching the folder
        /// id-only. An error response or any exception is traced and yields null; in debug builds
        /// the error response also trips an assertion.
        /// </summary>
        private FolderIdType GetFullFolderID(string folderID)
        {
            try
            {
                GetFolderType getFolder = new GetFolderType();
                getFolder.FolderIds = new BaseFolderIdType[1];
                FolderIdType fldID = new FolderIdType();
                fldID.Id = folderID;
                getFolder.FolderIds[0] = fldID;
                getFolder.FolderShape = new FolderResponseShapeType();
                getFolder.FolderShape.BaseShape = DefaultShapeNamesType.IdOnly;

                GetFolderResponseType resp = m_mailbox.GetFolder(getFolder);

                if (resp.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Error)
                {
                    Debug.Assert(false);
                    Trace.WriteLine("[ERROR] GetFullFolderID: {0}", folderID);
                    return null;
                }

                FolderInfoResponseMessageType resMessage    = (FolderInfoResponseMessageType)resp.ResponseMessages.Items[0];
                BaseFolderType folder  = resMessage.Folders[0];
                fldID.ChangeKey = folder.FolderId.ChangeKey;
                return fldID;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ERROR] GetFullFolderID: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolves a path of segments such as //Inbox::IPF.Note//Reports::IPF.Note from the
        /// connection root downward, one level per segment. A leading // is dropped, the path is
        /// split on // and each segment on ::, and each name is looked up under the current parent.
        /// A missing folder is created with the segment's class and announced through
        /// OnFolderCreateInMailbox. Segments of class IPF.Unknown are skipped and leave the parent
        /// unchanged. A segment without exactly one :: throws EswBadXMLException.
        /// </summary>
        private string GetFolderIdByPath(string szFolderPath, bool bIsPublicFolder = false)
        {
            if(szFolderPath == null) return null;
            if (szFolderPath.Substring(0, 2).CompareTo("//") == 0)
                szFolderPath = szFolderPath.Substring(2);

            BaseFolderType folder          = null;
            // Calls GetConnectionFolderId, so every path lookup repeats the root, name-resolution
            // and version requests and refreshes that state.
            string parentFolderId          = GetConnectionFolderId();
            string[] split_folderxPath_arr = null, array_link = null;

            //Create strings ParentFolderName::IPM.Note::Folder2ParentFolderName
            //this is array
            array_link = szFolderPath.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);

            //Create strings ParentFolderName::IPM.Note
            //this is array
            for (int i = 0; i < array_link.GetLength(0); i++)
            {
                split_folderxPath_arr = array_link[i].Split(new string[] { "::" }, StringSplitOptions.None);

                if (split_folderxPath_arr.Length != 2)
                {
                    throw new EswBadXMLException(string.Format("Bad ItemPath: {0}", szFolderPath));
                }
                if (0 == split_folderxPath_arr[1].CompareTo("IPF.Unknown"))
                {
                    continue;
                }
                folder = GetFolderByName(parentFolderId, split_folderxPath_arr[0]);
                if (folder == null)
                {
                    // CreateFolder may add a numeric suffix. Passing the array element by ref
                    // stores the final name there, so the event below reports it.
                    string curFolderId = CreateFolder(parentFolderId, ref split_folderxPath_arr[0], split_folderxPath_arr[1]);
                    if (OnFolderCreateInMailbox != null)
                    {
                        OnFolderCreateInMailbox(this, new FolderCreateEventArgs(curFolderId, parentFolderId, split_folderxPath_arr[0], split_folderxPath_arr[1]));
                    }
                    parentFolderId = curFolderId;
                }
                else
                {
                    parentFolderId = folder.FolderId.Id;
                }
            }
            return parentFolderId;
        }

        /// <summary>
        /// Finds a direct child whose display name equals szFolderName ignoring case; FullString
        /// containment means a whole-string match. It returns the first match, or null when there
        /// is none, when the response failed, or when no binding or no name is given.
        /// </summary>
        private BaseFolderType GetFolderByName(string szParentFolderId, string szFolderName)
        {
            if (m_mailbox == null || szFolderName == null)
                return null;

            FolderIdType[] destFoldersIdType = new FolderIdType[1];
            destFoldersIdType[0] = new FolderIdType();
            destFoldersIdType[0].Id = szParentFolderId;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            PathToUnindexedFieldType pathToDisplayName = new PathToUnindexedFieldType();
            pathToDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

            ConstantValueType constantValue = new ConstantValueType();

            constantValue.Value = szFolderName;
            FieldURIOrConstantType fieldURIorConstantType = new FieldURIOrConstantType();
            fieldURIorConstantType.Item = constantValue;

            ContainsExpressionType containsExpression = new ContainsExpressionType();
            containsExpression.Constant = constantValue;
            containsExpression.Item = pathToDisplayName;
            containsExpression.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            containsExpression.ContainmentComparisonSpecified = true;
            containsExpression.ContainmentMode = ContainmentModeType.FullString;
            containsExpression.ContainmentModeSpecified = true;

            RestrictionType restriction = new RestrictionType();
            restriction.Item = containsExpression;

            FindFolderType findFolder = new FindFolderType();
            findFolder.Traversal = FolderQueryTraversalType.Shallow;
            findFolder.ParentFolderIds = destFoldersIdType;
            findFolder.FolderShape = folderShape;
            findFolder.Restriction = restriction;

            FindFolderResponseType response = m_mailbox.FindFolder(findFolder);
            ResponseMessageType message = response.ResponseMessages.Items[0];

            if (message.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType[] folders = (response.ResponseMessages.Items[0] as FindFolderResponseMessageType).RootFolder.Folders;
                if (folders.GetLength(0) > 0)
                    return folders[0];
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Maps a failed response to a typed exception. The four wrong-folder-type codes become
        /// EswBadDestinationException; every other case, including a message without a code,
        /// becomes EswBadItemException.
        /// </summary>
        private Exception GetException(ResponseMessageType responseMessage)
        {
            if (responseMessage.ResponseCodeSpecified)
            {
                switch(responseMessage.ResponseCode)
                {
                    case ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder:
                    case ResponseCodeType.ErrorCannotCreateContactInNonContactFolder:
                    case ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder:
                    case ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder:
                    return new EswBadDestinationException(responseMessage.MessageText);
                    default:
                    return new EswBadItemException(responseMessage.MessageText);
                }
            }
            else
                return new EswBadItemException(responseMessage.MessageText);
        }

        /// <summary>
        /// Looks in a folder for items created strictly later than the given item's creation time,
        /// sent as text to the second with a trailing Z. It returns the first whose subject matches
        /// and whose received time also matches when the given item has one. It returns null when
        /// nothing fits, and a failed response throws EswException.
        /// </summary>
        private ItemIdType FindOneItem(string parentFolderID, ItemType item)
        {
            FindItemType findItem = new FindItemType();
            findItem.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemShape = new ItemResponseShapeType();
            itemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            findItem.ItemShape = itemShape;

            FolderIdType parentFolder = new FolderIdType();
            parentFolder.Id = parentFolderID;
            findItem.ParentFolderIds = new BaseFolderIdType[1];
            findItem.ParentFolderIds[0] = parentFolder;

            RestrictionType restriction = new RestrictionType();
            PathToUnindexedFieldType pathToUnindexedField = new PathToUnindexedFieldType();
            pathToUnindexedField.FieldURI = UnindexedFieldURIType.itemDateTimeCreated;

            FieldURIOrConstantType pathAndValue = new FieldURIOrConstantType();
            pathAndValue.Item = new ConstantValueType();
            (pathAndValue.Item as ConstantValueType).Value = item.DateTimeCreated.ToString("yyyy-MM-ddTHH:mm:ssZ");

            IsGreaterThanType isEqualTo = new IsGreaterThanType();
            isEqualTo.Item = pathToUnindexedField;
            isEqualTo.FieldURIOrConstant = pathAndValue;

            restriction.Item = isEqualTo;
            findItem.Restriction = restriction;

            FindItemResponseType response = m_mailbox.FindItem(findItem);

            foreach (ResponseMessageType message in response.ResponseMessages.Items)
            {
                FindItemResponseMessageType firm = (FindItemResponseMessageType)message;
                if (firm.ResponseClass == ResponseClassType.Success)
                {
                    ArrayOfRealItemsType items = (ArrayOfRealItemsType)firm.RootFolder.Item;
                    if (items.Items != null)
                    {
                        foreach (ItemType it in items.Items)
                        {
                            bool bTime = item.DateTimeReceivedSpecified ? (item.DateTimeReceived == it.DateTimeReceived) : true;
                            if (bTime && (it.Subject == item.Subject))
                            {
                                return it.ItemId;
                            }
                        }
                    }
                }
                else
                    throw new EswException(message.MessageText);
            }
            return null;
        }

        /// <summary>
        /// Asks the server for one time zone with full data and returns its first definition. A
        /// failed lookup logs a warning and any exception is logged; both return null, which
        /// CheckTimeZoneCompability takes as an unknown zone.
        /// </summary>
        private TimeZoneDefinitionType FindTimeZoneOnServer(string strTimeZoneId) {
            try {
                GetServerTimeZonesType getServerTimezone      = new GetServerTimeZonesType();
                getServerTimezone.Ids                         = new string[] { strTimeZoneId };
                getServerTimezone.ReturnFullTimeZoneData      = true;
                getServerTimezone.ReturnFullTimeZoneDataSpecified = true;

                GetServerTimeZonesResponseType response       = m_mailbox.GetServerTimeZones(getServerTimezone);

                GetServerTimeZonesResponseMessageType tzMessg = response.ResponseMessages.Items[0] as GetServerTimeZonesResponseMessageType;
                if (tzMessg.ResponseClass == ResponseClassType.Success)
                {
                    if (tzMessg.TimeZoneDefinitions != null && tzMessg.TimeZoneDefinitions.TimeZoneDefinition != null)
                        return tzMessg.TimeZoneDefinitions.TimeZoneDefinition[0];
                }
                else
                    Logger.WriteLine(string.Format("[WARNING] A time zone with the specified ID(\"{0}\") could not be found", strTimeZoneId));
            }
            catch (Exception e)
            {
                Logger.WriteLine("[WARNING] Can not get TimeZones from server.");
                Logger.WriteError(e);
            }
            return null;
        }
        /// <summary>
        /// Acts on calendar items only, and only when the request version enum is above
        /// Exchange2007_SP1. In that case it replaces start and end time zone ids the server does
        /// not return with UTC. Items without a start time zone are left alone, and each of the two
        /// checks is a separate server request.
        /// </summary>
        private void CheckTimeZoneCompability(ref ItemType item)
        {
            CalendarItemType calendarItem = item as CalendarItemType;
            if (calendarItem == null)
                return;
            if (m_mailbox.RequestServerVersionValue.Version > ExchangeVersionType.Exchange2007_SP1)
            {
                if (calendarItem.StartTimeZone == null)
                    return;

                if (FindTimeZoneOnServer(calendarItem.StartTimeZone.Id) == null)
                    calendarItem.StartTimeZone.Id = "UTC";
                if (FindTimeZoneOnServer(calendarItem.EndTimeZone.Id) == null)
                    calendarItem.EndTimeZone.Id = "UTC";
            }
        }
    }
}
//*********************************************************************************************
