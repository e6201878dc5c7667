/*
 * Holds the connection details of one remote console session as persisted settings and turns them
 * into other forms. It converts to and from settings XML through the settings serializer. It also
 * builds the text of an RDP connection file from an installed template plus per-session lines and
 * a newly registered permission id. It can close or kill the local process recorded for the
 * session once that process has outlived a fixed period. Two instances are equal when their
 * ProcessId and MachineId match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.BA.WebServices.Security;
using WelmeVio.Logging;
using EventLog = WelmeVio.Logging.EventLog;
using WelmeVio.Preferences;
using WelmeVio.Serialization;
using WelmeVio.Settings;
using WelmeVio.Threading;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebServices
{
    [Serializable]
    [ClassSetting(ClassSectionType.Sectioned)]
    public class RemoteConsoleInfo : SettingsBase, IEquatable<RemoteConsoleInfo>
    {
        /// <summary>
        /// Format string with one placeholder, filled with MachineName for the
        /// remoteapplicationname line in SaveToRDP.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.Format, new string[0])]
        static string lsConnectingTo = "Connecting to {0}";

        /// <summary>
        /// CleanUp kills the recorded process only when more than two hours have passed since
        /// LaunchedDateTime.
        /// </summary>
        static readonly TimeSpan ForceKillPeriod = new TimeSpan(2, 0, 0);
        /// <summary>
        /// Each permission registered by SaveToRDP is valid for one hour from the moment the RDP
        /// text is built.
        /// </summary>
        static readonly TimeSpan PermissionExpiryPeriod = new TimeSpan(1, 0, 0);

        [Setting] string machineId;
        [Setting] string machineName;
        [EncryptedSetting] string hostname;
        [Setting] int port;
        [Setting] int remotingPort;
        [EncryptedSetting] string userName;
        [EncryptedHiddenSetting] string password;
        [Setting] int processId;
        /// <summary>
        /// LaunchedDateTime reads and writes launchedDateTimeEncrypted rather than this field.
        /// </summary>
        [ObsoleteSetting] System.DateTime launchedDateTime;
        /// <summary>
        /// Launch time stored as the decimal string of DateTime ticks; for example
        /// DateTime.MinValue is stored as "0".
        /// </summary>
        [EncryptedSetting] string launchedDateTimeEncrypted;
        [Setting] bool useHttps;
        [Setting] bool supportsRemoteApp;
        [Setting] string jobToEdit;
		[Setting] string gateway;
        [Setting] Id<AccountInfo> accountId;

        #region Public Properties

        public string MachineId
        {
            get { return machineId; }
            set { machineId = value; }
        }

        public string MachineName
        {
            get { return machineName; }
            set { machineName = value; }
        }

        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public int RemotingPort
        {
            get { return remotingPort; }
            set { remotingPort = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public int ProcessId
        {
            get { return processId; }
            set { processId = value; }
        }

        public bool UseHttps
        {
            get { return useHttps; }
            set { useHttps = value; }
        }

        public bool SupportsRemoteApp
        {
            get { return supportsRemoteApp; }
            set { supportsRemoteApp = value; }
        }

        public System.DateTime LaunchedDateTime
        {
            get
            {
                // Text that is null or not a number yields DateTime.MinValue, which CleanUp reads
                // as never launched. The DateTime rebuilt from ticks has Kind Unspecified.
                long ticks;
                if (!long.TryParse(launchedDateTimeEncrypted, out ticks))
                    return DateTime.MinValue;

                return new DateTime(ticks);
            }
            set
            {
                launchedDateTimeEncrypted = value.Ticks.ToString();
            }
        }

        public string JobToEdit
        {
            get { return jobToEdit; }
            set { jobToEdit = value; }
        }

		public string Gateway
		{
			get { return gateway; }
			set { gateway = value; }
		}
        public Id<AccountInfo> AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }

        #endregion

        /// <summary>
        /// GetFilename appends this to the machine id, so machine "abc" gives "abc.rdp".
        /// </summary>
        public static string Extension = ".rdp";

        static RemoteConsoleInfo()
        {
            LocalizedSettings.Load(typeof(RemoteConsoleInfo));
        }

        /// <summary>
        /// Every string field starts empty rather than null, so GetHashCode, ToString and Filename
        /// work on a fresh instance.
        /// </summary>
        public RemoteConsoleInfo()
        {
            machineId = string.Empty;
            machineName = string.Empty;
            hostname = string.Empty;
            userName = string.Empty;
            password = string.Empty;
            launchedDateTime = DateTime.MinValue;
            launchedDateTimeEncrypted = DateTime.MinValue.Ticks.ToString();
            jobToEdit = string.Empty;
			gateway = string.Empty;
        }

    	/// <summary>
    	/// Deserialization constructor; its body sets the same empty defaults as the parameterless
    	/// constructor.
    	/// </summary>
    	public RemoteConsoleInfo(SerializationInfo info, StreamingContext context): base( info, context )
    	{
            machineId = string.Empty;
            machineName = string.Empty;
            hostname = string.Empty;
            userName = string.Empty;
            password = string.Empty;
            launchedDateTime = DateTime.MinValue;
            launchedDateTimeEncrypted = DateTime.MinValue.Ticks.ToString();
            jobToEdit = string.Empty;
			gateway = string.Empty;
    	}

        public static string GetFilename(string machineId)
        {
            return machineId + Extension;
        }

        public string Filename { get { return GetFilename(this.MachineId); } }

        public override string ToString()
        {
            return Hostname + ":" + Port.ToString() + " (" + MachineId + ")";
        }

        /// <summary>
        /// The permission id is appended to this prefix on the loadbalanceinfo line.
        /// </summary>
        public const string LoadBalanceCookieName = "Cookie: bammid=";

        /// <summary>
        /// Wraps the XML as the single section, under the name the serializer expects for this
        /// type, and loads it as an external text file. HandleSettingsUpgrade runs only when
        /// loading succeeds; on failure the method returns null.
        /// </summary>
        static RemoteConsoleInfo LoadFromXml(string xml)
        {
            RemoteConsoleInfo rci = new RemoteConsoleInfo();

            string sectionName = SettingsSerializer.GetLoadSectionName(rci, FieldSetType.Default);
            var sections = new System.Collections.Hashtable { {sectionName, xml} };
            bool success = SettingsBase.LoadSettings(rci, FieldSetType.ExternalTextFile, null, false, sections);

            if (success)
            {
                rci.HandleSettingsUpgrade();
                return rci;
            }

            return null;
        }

        /// <summary>
        /// Reverse of LoadFromXml: the serializer fills a table keyed by section name, and the XML
        /// stored under this instance's section is returned.
        /// </summary>
        public string SaveToXml()
        {
            var table = new System.Collections.Hashtable();
            string sectionName = SettingsSerializer.SaveInstance(this, FieldSetType.ExternalTextFile, null, table);
            return (string)table[sectionName];
        }

        /// <summary>
        /// Starts from the template file in the installation directory and appends one line per
        /// setting. Any exception, such as a missing template or a failing permission call, is
        /// logged and turns into an empty string, which SaveToFile then writes.
        /// </summary>
        public string SaveToRDP()
        {
            string pathTemplateRdp = System.IO.Path.Combine(BasicPreferences.GetInstance().InstallationPath, "RDPTemplate.dat");

            try
            {
                StringBuilder sb = new StringBuilder(File.ReadAllText(pathTemplateRdp));
                sb.AppendLine();
                sb.AppendLine("full address:s:" + Hostname);
                sb.AppendLine("username:s:" + UserName);
                // The remote-application lines appear only when SupportsRemoteApp is set.
                // JobToEdit adds a command line only inside this branch.
                if (SupportsRemoteApp)
                {
                    sb.AppendLine("remoteapplicationmode:i:1");
                    sb.AppendLine("remoteapplicationprogram:s:||PrineRex");
                    sb.AppendLine("alternate shell:s:rdpinit.exe");
                    
                    if (!string.IsNullOrEmpty(JobToEdit))
                    {
                        sb.AppendLine("remoteapplicationcmdline:s:-e:" + JobToEdit);
                    }
                }
                sb.AppendLine("remoteapplicationname:s:" + string.Format(lsConnectingTo, MachineName));

                // Each call registers a new permission for this account and machine that expires
                // PermissionExpiryPeriod from now. Its id travels in the load-balance cookie line.
                Id<RdpPermission> permissionId = RdpPermissionManager.Instance.AddPermission(accountId, machineId, DateTimeEx.Now.Add(PermissionExpiryPeriod));
                sb.AppendLine("loadbalanceinfo:s:" + LoadBalanceCookieName + permissionId.ToString());

                return sb.ToString();
            }
            catch (System.Exception ex)
            {
                EventLog.LogError(ErrorLevel.DebugVerbose, "RemoteConsoleInfo", "", "Read RDP template error ", ex);
            }

            return string.Empty;
        }

        public void SaveToFile(string fullFilePath)
        {
            // Passing false overwrites an existing file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(fullFilePath, false))
            {
                writer.Write(SaveToRDP());
            }
        }

		/// <summary>
		/// Returns true when no process is recorded (processId 0) or when the close or kill call
		/// succeeds. Returns false when the id matches no running process or when any call throws.
		/// </summary>
		public bool Kill()
		{
			if (processId == 0)
			{
                // don't kill, but true for success
				return true;
			}

			Process process;
			try
            {
				process = Process.GetProcessById(ProcessId);
            }
            catch (ArgumentException)
            {
                //ID does not corespond to any exisitng process
                return false;
            }
            catch (System.Exception ex)
            {
                EventLog.LogError(ErrorLevel.DebugVerbose, "RemoteConsoleInfo", "", "GetProcessById error", ex);
                return false;
            }

            try
            {
                // CloseMainWindow returns false when the close message cannot be sent, for example
                // when there is no main window, and the process is then killed. When it returns
                // true, Close only releases the handle and does not wait for the process to exit.
                if (!process.CloseMainWindow())
                    process.Kill();
                else
                    process.Close();

                System.Threading.Thread.Sleep(25);
            }
            catch (System.Exception ex)
            {
                EventLog.LogError(ErrorLevel.DebugVerbose, "RemoteConsoleInfo", "", "Close/Kill process error", ex);
                return false;
            }

            return true;
		}

        /// <summary>
        /// Parses the file as settings XML, the format of SaveToXml, not the RDP text that
        /// SaveToFile writes. Returns null when loading fails.
        /// </summary>
        public static RemoteConsoleInfo LoadFromFile(string fullFilePath)
        {
            RemoteConsoleInfo rci;
            using (StreamReader reader = new StreamReader(fullFilePath))
            {
                rci = LoadFromXml(reader.ReadToEnd());
            }
            return rci;
        }

        /// <summary>
        /// Returns Kill's result only when the launch time lies more than ForceKillPeriod before
        /// UtcNow; in every other case it returns false and leaves the process running.
        /// </summary>
        public bool CleanUp()
        {
            if (LaunchedDateTime == DateTime.MinValue)
                // desktop has never been launched
                return false;

            if (DateTimeEx.UtcNow.Subtract(LaunchedDateTime) > ForceKillPeriod)
                return Kill();

            return false;
        }

        #region Comparison handling

        /// <summary>
        /// Identity is ProcessId plus MachineId; hostname, port and credentials play no part.
        /// </summary>
        public bool Equals(RemoteConsoleInfo other)
        {
            if (other == null)
                return false;

            return (this.ProcessId == other.ProcessId && this.MachineId == other.MachineId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            RemoteConsoleInfo rciObj = obj as RemoteConsoleInfo;
            if (rciObj == null)
                return false;
            return Equals(rciObj);
        }

        public override int GetHashCode()
        {
            // Matches Equals: the same machineId and processId always give the same hash.
            return machineId.GetHashCode() + processId;
        }

        public static bool operator ==(RemoteConsoleInfo rci1, RemoteConsoleInfo rci2)
        {
            // Casting to object avoids calling this operator again. When either side is null,
            // object.Equals returns true only if both are null.
            if (((object)rci1 == null) || ((object)rci2 == null))
                return object.Equals(rci1, rci2);

            return rci1.Equals(rci2);
        }

        public static bool operator !=(RemoteConsoleInfo rci1, RemoteConsoleInfo rci2)
        {
            if (((object)rci1 == null) || ((object)rci2 == null))
                return !object.Equals(rci1, rci2);

            return !(rci1.Equals(rci2));
        }

        #endregion
    }
}
