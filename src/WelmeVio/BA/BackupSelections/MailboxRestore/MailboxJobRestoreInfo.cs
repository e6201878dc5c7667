/*
 * Keeps the restore history of one job as a flat list of PST outputs, and builds from it a
 * per-server tree that forms the root of a restore tree. A job can be loaded by key from the
 * settings store, from a serialized string, or by runtime deserialization. Each constructor ends
 * in Init. Init copies the persisted outputs array into outputList, calls CheckSettingsUpgrade,
 * drops outputs whose PST file is gone, and then passes each output through LoadMailbox to build
 * serverList. Save copies outputList back into outputs before persisting. Credentials for a
 * separate network logon are stored as encrypted settings and turned back into plain text after
 * deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using WelmeVio.Functional;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.UserId;
using WelmeVio.BA.Exmerge;

using WelmeVio.Security.Cryptography;

namespace WelmeVio.BA.BackupSelections.MailboxRestore
{
    /*
     * MailboxJobRestoreInfo
     *      serverList
     *          MailboxServerRestoreInfo
     *              periodList
     *                  MailboxPeriodRestoreInfo
     *                      mailboxList
     *                          MailboxRestoreInfo
     */

    /// <summary>
    /// Represents a fully loaded job
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.User, StoreType.File, "history", false)]
    public class MailboxJobRestoreInfo : SettingsBase, ITreePart, IUseClientAccessServerRole, INetOnlyID
    {
        /// <summary>
        /// Identifies the job. Key prefixes it with "mailhistory." to form the section name.
        /// </summary>
        [Setting]
        private string jobKey;
        [Setting]
        private string clientAccessServerName;

        /// <summary>
        /// Held encrypted in storage. OnDeserialization turns the stored text back into plain text.
        /// </summary>
        [EncryptedSetting]
        private string netOnlyIDDomain;
        [EncryptedSetting]
        private string netOnlyIDUserName;
        [EncryptedHiddenSetting]
        private string netOnlyIDPassword;
        /// <summary>
        /// Persisted form of outputList. Null means nothing was ever stored for this job, which
        /// IsUninitialized reports. It is refreshed from outputList only in Save.
        /// </summary>
        [Setting]
        private MailboxOutputRestoreInfo[] outputs;

        /// <summary>
        /// Working list of outputs that the other members read and change. Init fills it from
        /// outputs.
        /// </summary>
        [NonSetting]
        private List<MailboxOutputRestoreInfo> outputList;
        /// <summary>
        /// Per-server tree built from outputList in Init and updated by LoadMailbox. It is not
        /// persisted.
        /// </summary>
        [NonSetting]
        private List<MailboxServerRestoreInfo> serverList;

        public string JobKey { get { return this.jobKey; } }

        public virtual string ClientAccessServerName
        {
            get { return clientAccessServerName; }
            set { clientAccessServerName = value; }
        }

        public virtual string NetOnlyIDDomain
        {
            get { return this.netOnlyIDDomain; }
            set
            {
                // Null becomes empty and surrounding whitespace is removed, so a value assigned
                // here is never null.
                this.netOnlyIDDomain = (value ?? string.Empty).Trim();
            }
        }

        public virtual string NetOnlyIDUserName
        {
            get { return this.netOnlyIDUserName; }
            set
            {
                this.netOnlyIDUserName = (value ?? string.Empty).Trim();
            }
        }

        public virtual string NetOnlyIDPassword
        {
            get { return this.netOnlyIDPassword; }
            set
            {
                this.netOnlyIDPassword = (value ?? string.Empty).Trim();
            }
        }

        public virtual bool IsNetOnlyIDRequired
        {
            // Only the user name decides. A domain or password without a user name is ignored.
            get { return !string.IsNullOrEmpty(this.NetOnlyIDUserName); }
        }

        public virtual Maybe<LogonUPD> RemoteLogon
        {
            get
            {
                // Builds the logon from the trimmed fields. Without a user name the result is
                // Nothing.
                if (this.IsNetOnlyIDRequired)
                    return new LogonUPD(this.NetOnlyIDUserName, this.NetOnlyIDPassword, this.NetOnlyIDDomain);
                else
                    return Maybe<LogonUPD>.Nothing;
            }
        }

        public string Key
        {
            // Example: job key "abc" gives "mailhistory.abc".
            get { return "mailhistory." + this.JobKey; }
        }

        public override object ReadSectionKey()
        {
            return this.Key;
        }

        /// <summary>
        /// Loads from a string instead of the store. The string goes into a one-entry table under
        /// the section name the serializer would read, and LoadSettings is pointed at that table.
        /// </summary>
        private MailboxJobRestoreInfo(FieldSetType setType, string serializedData)
        {
            string loadSectionName = SettingsSerializer.GetLoadSectionName(this, setType);

            Hashtable dataTable = new Hashtable();
            dataTable.Add(loadSectionName, serializedData); 

            LoadSettings(this, setType, null, true, dataTable);
            this.Init();
        }

        /// <summary>
        /// jobKey must be assigned before LoadSettings because Key, and so the section that is
        /// read, depends on it.
        /// </summary>
        public MailboxJobRestoreInfo(string jobKey)
        {
            this.jobKey = jobKey;
            this.LoadSettings();
            this.Init();
        }

        /// <summary>
        /// outputList and serverList are not settings, so Init rebuilds them after the base
        /// restores the fields.
        /// </summary>
        public MailboxJobRestoreInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Init();
        }

        public TargetPSTFormat PSTFormat
        {
            get
            {
                // Returns the format of the first output only. With no outputs it falls back to
                // ExchangeANSI.
                foreach (MailboxOutputRestoreInfo output in this.outputList)
                {
                    return output.PSTFormat;
                }
                return TargetPSTFormat.ExchangeANSI;
            }
        }

        public MailboxOutputRestoreInfo[] MailboxOutputRestoreInfos
        {
            get { return this.outputs; }
        }

        public bool IsUninitialized
        {
            get
            {
                // Differs from IsEmpty: an outputs array of length zero counts as initialized.
                return this.outputs == null;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True when no outputs remain, including when CheckMailboxPSTs dropped every one.
                return this.outputList.Count == 0;
            }
        }

        public MailboxServerRestoreInfo[] Servers
        {
            get
            {
                // Returns a copy, so callers cannot change serverList through it.
                return this.serverList.ToArray();
            }
        }

        public List<string> PstPaths
        {
            get
            {
                List<string> l = new List<string>();
                foreach (MailboxOutputRestoreInfo output in this.outputList)
                {
                    // Several outputs can share a PST path. Each path is listed once, in
                    // first-seen order, compared case-sensitively.
                    if (!l.Contains(output.PstPath))
                        l.Add(output.PstPath);
                }
                return l;
            }
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            try
            {
                // A Base64 string has a length that is a multiple of 4, so only values of such a
                // length are tried. Any exception leaves the stored text unchanged.
                if (!String.IsNullOrEmpty(this.netOnlyIDDomain) && this.netOnlyIDDomain.Length > 0 && (this.netOnlyIDDomain.Length % 4) == 0)
                {
                    this.netOnlyIDDomain = Rijndael.K1.Base64DecodeAndDecrypt(this.netOnlyIDDomain);
                    EventLog.AlternateLog("MailboxJobRestoreInfo", "netOnlyIDDomain decrypted successfully!");
                }
            }
            catch (Exception)
            { }
            try
            {
                if (!String.IsNullOrEmpty(this.netOnlyIDPassword) && this.netOnlyIDPassword.Length > 0 && (this.netOnlyIDPassword.Length % 4) == 0)
                {
                    // The password goes through Rijndael2.K1, cast to Rijndael, while the domain
                    // and user name use Rijndael.K1.
                    this.netOnlyIDPassword = ((Rijndael)Rijndael2.K1).Base64DecodeAndDecrypt(this.netOnlyIDPassword);
                    EventLog.AlternateLog("MailboxJobRestoreInfo", "netOnlyIDPassword decrypted successfully!");
                }
            }
            catch (Exception)
            { }
            try
            {
                if (!String.IsNullOrEmpty(this.netOnlyIDUserName) && this.netOnlyIDUserName.Length > 0 && (this.netOnlyIDUserName.Length % 4) == 0)
                {
                    this.netOnlyIDUserName = Rijndael.K1.Base64DecodeAndDecrypt(this.netOnlyIDUserName);
                    EventLog.AlternateLog("MailboxJobRestoreInfo", "netOnlyIDUserName decrypted successfully!");
                }
            }
            catch (Exception)
            { }
        }

        private void Init()
        {
            // With no persisted outputs, the list starts empty and the upgrade and PST checks are
            // skipped.
            if (this.outputs == null)
            {
                this.outputList = new List<MailboxOutputRestoreInfo>();
            }
            else
            {
                this.outputList = new List<MailboxOutputRestoreInfo>(this.outputs);
                // Both calls run before serverList exists. At that point GetMatchingServer returns
                // null inside CheckMailboxPSTs, so only outputList is trimmed.
                this.CheckSettingsUpgrade();
                this.CheckMailboxPSTs();
            }

            // Built after the list is trimmed, so the tree holds only the surviving outputs.
            this.serverList = new List<MailboxServerRestoreInfo>();

            foreach (MailboxOutputRestoreInfo output in this.outputList)
            {
                this.LoadMailbox(output);
            }
        }

        /// <summary>
        /// Adds the output if it is new, then replaces the server node with the same name (ignoring
        /// case) by a fresh node seeded with this output, and copies the old node's periods into
        /// it. The logon comes from the output, or from the old node when the output has none.
        /// </summary>
        public void LoadMailbox(MailboxOutputRestoreInfo output)
        {
            if (!this.outputList.Contains(output))
                this.outputList.Add(output);

            MailboxServerRestoreInfo oldServerInfo = this.GetMatchingServer(output);
            LogonUPD logon = output.Logon;

            if (oldServerInfo != null)
            {
                if (logon == null)
                    logon = oldServerInfo.Logon;

                this.serverList.Remove(oldServerInfo); // these will be replaced with new objects, so remove them here
            }

            MailboxServerRestoreInfo newServerInfo = new MailboxServerRestoreInfo(output.Server, logon);
            this.serverList.Add(newServerInfo);
            newServerInfo.LoadMailbox(output);

            // Add the periodList that we deleted, but take precedence since we were deserialized
            if (oldServerInfo != null)
                newServerInfo.MergePeriodsFrom(oldServerInfo);
        }

        public void CheckMailboxPSTs()
        {
            // Collects first and removes afterwards, because removing from outputList while
            // enumerating it would throw.
            List<MailboxOutputRestoreInfo> itemsToRemove = new List<MailboxOutputRestoreInfo>();
            foreach (MailboxOutputRestoreInfo mailbox in this.outputList)
            {
                if (!mailbox.Exists) // then we do not consider it a valid restore option
                {
                    itemsToRemove.Add(mailbox);

                    // The matching server node also drops the output, so the tree stays in step
                    // with outputList.
                    MailboxServerRestoreInfo serverInfo = this.GetMatchingServer(mailbox);
                    if (serverInfo != null)
                        serverInfo.RemoveMailbox(mailbox);
                }
            }

            bool removedSomething = false;
            foreach (MailboxOutputRestoreInfo removeOutput in itemsToRemove)
            {
                this.outputList.Remove(removeOutput);
                removedSomething = true;
            }

            // Persists only when something was removed, so loading an intact job writes nothing.
            if (removedSomething)
                this.Save();
        }

        public void Save()
        {
            // Copies the list into the persisted array first. Without this, changes made only to
            // outputList would not reach SaveSettings.
            this.outputs = this.outputList.ToArray();
            this.SaveSettings();
        }

        public string GetSerializedData()
        {
            // Serializes into a scratch table instead of the store. SaveInstance returns the key
            // under which the string was placed. The result is null if that entry is not a string.
            Hashtable dataTable = new Hashtable();
            string key = SettingsSerializer.SaveInstance(this, FieldSetType.User, null, dataTable);
            return dataTable[key] as string;
        }

        public static MailboxJobRestoreInfo LoadFromSerializedData(string serializedData)
        {
            // Inverse of GetSerializedData. Both use the User field set.
            return new MailboxJobRestoreInfo(FieldSetType.User, serializedData);
        }

        private MailboxServerRestoreInfo GetMatchingServer(MailboxOutputRestoreInfo mailbox)
        {
            if (this.serverList == null)
                return null;

            return this.serverList.Find(delegate(MailboxServerRestoreInfo tryServer)
            {
                // Matches on server name, ignoring case through ToLower. The first match wins.
                return tryServer.Server.Name.ToLower() == mailbox.Server.Name.ToLower();
            });
        }

        public static string GetXmlStringFromJobKey(string jobKey)
        {
            // Loading runs Init, which may save a trimmed history before the string is produced.
            MailboxJobRestoreInfo job = new MailboxJobRestoreInfo(jobKey);
            return job.GetSerializedData();
        }

        // ---------------------------- ITreePart ----------------------------

        public IEnumerable<ITreeLeaf> GetLeaves()
        {
            // The job node has no leaves. Its content is reached through the server subtrees.
            yield break;
        }

        public Path GetPath()
        {
            // The job node contributes an empty path.
            return Path.FromString(string.Empty);
        }

        public IEnumerable<ITreePart> GetSubTrees()
        {
            // Enumerates the live list lazily, so changing serverList during enumeration throws.
            foreach (MailboxServerRestoreInfo server in this.serverList)
            {
                yield return server;
            }
        }

        // ---------------------------- Upgrades ----------------------------

        public override int CurrentSettingsVersion
        {
            get
            {
                // Stored data below version 1 goes through the duplicate-collapsing step in
                // HandleSettingsUpgrade.
                return 1;
            }
        }
        protected override bool HandleSettingsUpgrade()
        {
            if (this.settingsVersion < 1)
            {
                // Only load the latest files into the mailboxList
                List<MailboxOutputRestoreInfo> finalList = new List<MailboxOutputRestoreInfo>();

                foreach (MailboxOutputRestoreInfo output in this.outputList)
                {
                    // IndexOf matches through Equals, which for outputs compares PstPath along
                    // with the inherited fields.
                    int index = finalList.IndexOf(output);

                    if (index < 0)
                    {
                        finalList.Add(output);
                    }
                    else
                    {
                        TimeSpan span1 = output.TimeSpan;
                        TimeSpan span2 = finalList[index].TimeSpan;
                        // Keeps the output covering the longer date range. Example: an entry
                        // spanning 3 days replaces one spanning 1 day, and a tie keeps the one
                        // seen first.
                        if (span1 > span2)
                        {
                            finalList[index] = output;
                        }
                    }
                }
                this.outputList = finalList;

                // Writes the collapsed list back through Save, which copies outputList into
                // outputs.
                this.Save();
            }
            return true;
        }
    }
}
