using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.UserId;
using WelmeVio.SupportedApplications;
using WelmeVio.Settings;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Persisted through the settings framework; every field marked [Setting] is saved and
    /// restored, so renaming or retyping one changes what older saved jobs load into.
    /// </summary>
    [Serializable, ClassSetting((ClassSectionType)6)]
    public class ExchangeMailboxSelection : SettingsBase, IBackupSelection
    {
        [NonSetting]
        public static readonly ExchangeMailboxSelection Empty;
        /// <summary>
        /// Never assigned in the code here, so it stays null.
        /// </summary>
        public static readonly ExchangeMailboxSection PublicFolders;

        /// <summary>
        /// Empty is built once, when the type is first touched, through the parameterless
        /// constructor, which also runs Init.
        /// </summary>
        static ExchangeMailboxSelection()
        {
            Empty = new ExchangeMailboxSelection();
        }

        [Setting]
        public string ServerName;
        [Setting]
        public bool IsActive;
        [Setting]
        public ServerInfo serverInfo;
        [Setting]
        private LogonUPD logon;
        [Setting]
        protected bool backupPublicFolders;

        public ExchangeMailboxSelection()
        {
            Init();
        }

        /// <summary>
        /// The deserializing constructor skips Init; OnDeserialization runs it once the fields are
        /// restored.
        /// </summary>
        public ExchangeMailboxSelection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ExchangeMailboxSelection(ExchangeServer server)
        {
            serverInfo = server.ServerInfo;
            logon = server.Logon;
            Init();
        }

        /// <summary>
        /// Fills in whichever of ServerName and serverInfo is missing from the other. When both are
        /// null, or both are set, nothing changes here.
        /// </summary>
        private void Init()
        {
            // A missing logon falls back to LogonUPD(true), so later callers such as Server never
            // get a null logon.
            if (this.logon == null)
            {
                this.logon = new LogonUPD(true);
            }

            if (ServerName == null && serverInfo != null)
            {
                ServerName = serverInfo.Name;
            }
            else if (ServerName != null && serverInfo == null)
            {
                // Queries the server using the logon set above, so this must run after the logon
                // fallback. A null result is only logged as a warning; serverInfo stays null and
                // the selection still loads.
                serverInfo = ExchangeQuery.FindDetailsForServer(ServerName, logon);
                if (serverInfo == null)
                    LogError(Logging.ErrorLevel.Warning, "5577", String.Format("Unable to determine details for exchange server '{0}', please remove and add again manually", ServerName));
            }
        }

        [Setting]
        DateTime minDateTime = DateTime.MinValue;
        [Setting]
        DateTime maxDateTime = DateTime.MaxValue;
        [Setting]
        private ArrayList selectedMailboxes = new ArrayList();
        [Setting]
        public MailboxSelectionType SelectionType = MailboxSelectionType.OnlySelectedMailboxes;

        [Setting]
        private Boolean includeHiddenUsers = true;

        [Setting]
        private Boolean includeDisabledUsers = true;

        /// <summary>
        /// When this array has any entries it takes precedence over selectedMailboxes in
        /// SelectedMailboxes and is checked first in IsIncluded.
        /// </summary>
        [Setting]
        private MailboxRestore.MailboxRestoreInfo[] selectedMailboxObjects = new MailboxRestoreInfo[0]; // this array is an array composed of selections by new version of (MAPI|webservice)Explorer.  The ArrayList is kept for backcompat

        /// <summary>
        /// Init runs again after load so jobs saved without serverInfo or logon get them filled in.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            Init();
        }

        public DateTime MinDateTime
        {
            get { return minDateTime; }
            set { minDateTime = value; }
        }

        public DateTime MaxDateTime
        {
            get { return maxDateTime; }
            set { maxDateTime = value; }
        }

        public ServerInfo ServerInfo
        {
            get { return serverInfo; }
        }

        /// <summary>
        /// A new ExchangeServer is built on every read, so changes to it are not kept here.
        /// </summary>
        public ExchangeServer Server
        {
            get { return new ExchangeServer(ServerInfo, logon); }
        }

        /// <summary>
        /// Returns the stored collection itself rather than a copy; an empty object array falls
        /// through to the string list.
        /// </summary>
        public IList SelectedMailboxes
        {
            get
            {
                // this means this object has special notification setup that has only existed since a certain version.  we keep the old method for backwards compat 
                if (selectedMailboxObjects.Length > 0)
                {
                    return selectedMailboxObjects;
                }

                return selectedMailboxes;
            }
        }

        /// <summary>
        /// Passing a list always clears the object array, so the list becomes the active selection.
        /// A null list is stored as an empty list.
        /// </summary>
        public void SetMailboxSelection(ArrayList mailboxSelection)
        {
            selectedMailboxObjects = new MailboxRestore.MailboxRestoreInfo[0]; // force a clear of the MailboxRestoreInfo objects only if an ArrayList is passed

            // this is bad practice but keeping this for back compat for now
            if (mailboxSelection == null)
            {
                selectedMailboxes = new ArrayList();
            }
            else
            {
                selectedMailboxes = mailboxSelection;
            }
        }

        /// <summary>
        /// The string list is cleared so the two forms never both hold entries. A null argument is
        /// stored as given, which makes later reads of selectedMailboxObjects throw.
        /// </summary>
        public void SetMailboxSelection(MailboxRestore.MailboxRestoreInfo[] mailboxSelection)
        {
            selectedMailboxes.Clear(); // for safety sake
            selectedMailboxObjects = mailboxSelection;
        }

        /// <summary>
        /// Adds a given mailbox to the selection list.
        /// </summary>
        /// <param name="mailbox"></param>
        /// <returns>true if the mailbox has been added to the list or false if it is
        /// already in the list</returns>
        public bool AddMailbox(string mailbox)
        {
            if (selectedMailboxes.Contains(mailbox))
                return false;
            selectedMailboxes.Add(mailbox);
            return true;
        }

        /// <summary>
        /// Duplicates are found by == on the objects, and the array grows by copying into one slot
        /// longer, e.g. 3 entries become 4.
        /// </summary>
        public bool AddMailbox(MailboxRestore.MailboxRestoreInfo mailbox)
        {
            // manual contains execution
            foreach (MailboxRestoreInfo mailboxInfo in selectedMailboxObjects)
            {
                if (mailbox == mailboxInfo)
                {
                    return false;
                }
            }

            MailboxRestore.MailboxRestoreInfo[] newMailboxInfoArray = new MailboxRestoreInfo[selectedMailboxObjects.Length + 1];
            selectedMailboxObjects.CopyTo(newMailboxInfoArray, 0);
            newMailboxInfoArray[newMailboxInfoArray.Length - 1] = mailbox;
            selectedMailboxObjects = newMailboxInfoArray;
            return true;
        }

        /// <summary>
        /// Removes a given mailbox from the selection list.
        /// </summary>
        /// <param name="mailbox"></param>
        /// <returns>true if the mailbox has been removed from the list or false if it
        /// isn't in the list</returns>
        public bool RemoveMailbox(string mailbox)
        {
            // Removing any mailbox turns an "all mailboxes" choice into "only selected", so the
            // rest of the list is not ignored.
            if (!selectedMailboxes.Contains(mailbox))
                return false;
            selectedMailboxes.Remove(mailbox);
            if (SelectionType == MailboxSelectionType.AllMailboxes)
                SelectionType = MailboxSelectionType.OnlySelectedMailboxes;
            return true;
        }

        /// <summary>
        /// List.Contains and Remove use Equals, while AddMailbox compares with ==, so the two may
        /// disagree if the type defines equality differently.
        /// </summary>
        public bool RemoveMailbox(MailboxRestore.MailboxRestoreInfo mailbox)
        {
            List<MailboxRestoreInfo> newMailboxArray = new List<MailboxRestoreInfo>(selectedMailboxObjects);
            if (!newMailboxArray.Contains(mailbox))
                return false;
            newMailboxArray.Remove(mailbox);
            selectedMailboxObjects = newMailboxArray.ToArray();
            if (SelectionType == MailboxSelectionType.AllMailboxes)
                SelectionType = MailboxSelectionType.OnlySelectedMailboxes;

            return true;
        }

        /// <summary>
        /// Determins whether a given mailbox is included in this selection.
        /// 
        /// </summary>
        /// <param name="mailboxName"></param>
        /// <returns>false means excluded.</returns>
        public bool IsIncluded(string mailboxName)
        {
            if (SelectionType == MailboxSelectionType.AllMailboxes)
                return true;

            foreach (MailboxRestoreInfo mailboxInfo in selectedMailboxObjects)
            {
                if (
                    (!mailboxInfo.IsPublicFolders && mailboxInfo.Mailbox.Name == mailboxName) // check if mailbox obj and do name compare
                    ||
                    (mailboxInfo.IsPublicFolders && mailboxName == "Public Folders"))// or this designation is for public folders and that's the correct place to look
                {
                    if (SelectionType == MailboxSelectionType.OnlySelectedMailboxes)
                        return true;
                    return false;
                }
            }

            foreach (string mailbox in selectedMailboxes)
            {
                if (mailbox == mailboxName)
                {
                    if (SelectionType == MailboxSelectionType.OnlySelectedMailboxes)
                        return true;
                    return false;
                }
            }

            if (SelectionType == MailboxSelectionType.AllExceptSelectedMailboxes)
                return true;
            return false;
        }

        public override string ToString()
        {
            return "Exchange Mailboxes on: " + this.ServerName;
        }

        public Boolean IncludeDisabledUsers
        {
            get { return includeDisabledUsers; }
            set { includeDisabledUsers = value; }
        }

        public Boolean IncludeHiddenUsers
        {
            get { return includeHiddenUsers; }
            set { includeHiddenUsers = value; }
        }

        public Boolean BackupPublicFolders
        {
            get { return backupPublicFolders; }
            set { backupPublicFolders = value; }
        }

        public void UpdateServerLogon(LogonUPD newLogon)
        {
            logon = newLogon;
        }

        /// <summary>
        /// Runs the backup selection test and returns 'true' if all parts passed the test.
        /// 
        /// A return value of 'false' signifies that one or more part of this 
        /// selection did not pass the test. Additional information about the test results 
        /// can be retrieved via the 'out' paramter.</summary>
        /// <param name="conditions">Will contain information about the test result.</param>
        /// <param name="callerCanBlock">A flag to determine whether a user interface (i.e. the BackupDefinitionForm) is blocking our call. If there is an existing UI that will be displaying our results, we should allow it to interact with its user at this time with modal popups.</param>
        /// <returns>Whether all the tests passed.</returns>
        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock)
        {
            conditions = new BackupCondition[0]; // exchange has no tests
            return true;
        }

        /// <summary>
        /// Besides explicit picks, any selection type other than OnlySelectedMailboxes counts as
        /// active even when the list is empty, and so does a public-folder backup.
        /// </summary>
        public bool HasActiveSelections()
        {
            if (SelectionType != MailboxSelectionType.OnlySelectedMailboxes || SelectedMailboxes.Count > 0 || BackupPublicFolders)
            {
                return true;
            }

            return false;
        }

        [Serializable]
        public enum MailboxSelectionType
        {
            /// <summary>
            /// The numeric values are what is persisted; do not renumber.
            /// </summary>
            AllMailboxes = 0,
            OnlySelectedMailboxes = 1,
            AllExceptSelectedMailboxes = 2,
            // The names the mailbox engine and the mailbox restorer use; None filters nothing.
            None = AllMailboxes,
            IncludeAll = AllMailboxes,
            IncludeFromList = OnlySelectedMailboxes,
            ExcludeFromList = AllExceptSelectedMailboxes,
            ExcludeSelected = AllExceptSelectedMailboxes,
        }
    }
}
