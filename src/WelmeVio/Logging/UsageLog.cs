/*
 * Keeps one process-wide usage log that appends JSON lines to a file and switches to a new file
 * every LogTimeSpanLimit. CreateInstance builds the single instance only when usage logging is
 * enabled, and the static LogEvent does nothing until then. Each write resolves the path through
 * UpdateLogNameIfNeeded, which on the first write or after the limit picks a new name and writes
 * the header as that file's first line. Failures are reported through EventLog, never thrown to
 * callers.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Text;
using System.Linq;
using WelmeVio.Config;
using WelmeVio.Preferences;
using WelmeVio.Text;

namespace WelmeVio.Logging
{
    public class UsageLog
    {
        private static UsageLog instance = null;
        private readonly UsageLogHeader LogHeader;
        protected UsageLog(Custom.ICustomBuild customBuild, int trialDays)
        {
            Process proc = Process.GetCurrentProcess();
            this.LogHeader = new UsageLogHeader(Statistics.StatisticsInstallationIdentifier.Instance
                                                         , Software.Software.Instance.ProductID
                                                         , BasicPreferences.GetInstance().VersionNumber
                                                         , customBuild.Name
                                                         , trialDays
                                                         , proc.ProcessName
                                                         , proc.Id);
        }

        public static void CreateInstance(Custom.ICustomBuild customBuild, int trialDaysLeft)
        {
            try
            {
                if (customBuild == null)
                {
                    throw new ArgumentNullException("customBuild");
                }

                // A later call never replaces an existing instance, even with other arguments.
                if(instance == null
                && IsUsageLoggingEnabled(trialDaysLeft))
                {
                    instance = new UsageLog(customBuild, trialDaysLeft);
                }
            }
            catch(Exception e)
            {
                // A null customBuild lands here too, so CreateInstance never throws.
                EventLog.LogError(ErrorLevel.Error
                                , "UsageLog"
                                , ""
                                , string.Format("Failed {0}", "CreateInstance"), e);
            }
        }
        /// <summary>
        /// Also used by UsageLogs, which treats a file as completed once it is an hour older than
        /// this.
        /// </summary>
        public static TimeSpan LogTimeSpanLimit = TimeSpan.FromHours(6);

        public static bool IsUsageLoggingEnabled(bool isInTrial)
        {
            bool isEnabled = isInTrial;
            // The config value EnableUsageLogging overrides the trial default; with no setting, 3
            // trial days left enables logging and 0 days disables it.
            isEnabled = ConfigHelper.GetPropertyAsBool("", "EnableUsageLogging", isEnabled);
            EventLog.LogDebug("UsageLog", string.Format("IsUsageLoggingEnabled : {0}", isEnabled));
            return isEnabled;
        }

        public static bool IsUsageLoggingEnabled(int trialDaysLeft)
        {
            return IsUsageLoggingEnabled(trialDaysLeft > 0);
        }

        public static bool IsUsageLogInstanceExists
        {
            get
            {
                return instance != null;
            }
        }
        public static string FileNamePrefix = "Usage.";
        public static void LogEvent(UsageEvent usageEvent)
        {
            if (instance != null)
            {
                instance.Log(usageEvent);
            }
        }

        private string LogName { get; set; }
        private DateTime LogCreationTime { get; set; }
        private bool IsTimeSpanExceeded
        {
            get
            {
                return ((DateTime.UtcNow - this.LogCreationTime) > LogTimeSpanLimit);
            }
        }

        private void UpdateLogNameIfNeeded()
        {
            bool isEmptyName = StringHelper.IsNullOrWhiteSpace(this.LogName);
            if (isEmptyName || IsTimeSpanExceeded)
            {
                this.LogCreationTime = DateTime.UtcNow;
                Process proc = Process.GetCurrentProcess();
                // For process App, id 4321, at 09:30:45 UTC on the 12th this gives
                // Usage.App.12093045.4321; the header written next goes through Log(object), whose
                // own path lookup finds the name already set, so it lands first in the new file,
                // before the event that triggered the switch.
                this.LogName = string.Format("{0}{1}.{2}.{3}", FileNamePrefix, proc.ProcessName, DateTime.UtcNow.ToString("ddHHmmss"), proc.Id);

                //write header line in the brand new log
                this.Log(LogHeader);
            }
        }
        private string GetLogFullPath()
        {
            UpdateLogNameIfNeeded();
            return EventLog.LogFileName(LogName);
        }

        /// <summary>
        /// The path is resolved before serializing so that the switch to a new file and its header
        /// happen first; the serializer uses the object's runtime type, so derived event classes
        /// keep all their data members.
        /// </summary>
        private void Log(object obj)
        {
            if(obj == null)
            {
                return;
            }
            string logFullPath = GetLogFullPath();
            try
            {
                MemoryStream ms = new MemoryStream();
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(ms, obj);
                byte[] jsonBytes = ms.ToArray();
                ms.Close();
                string json = Encoding.UTF8.GetString(jsonBytes, 0, jsonBytes.Length);
                // json is a string, so this binds to the Log(string) overload, which appends it as
                // one line.
                Log(json);
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("UsageLog", string.Format("Failed to serialize UsageEvent to file {0}: {1}", logFullPath, e.Message));
            }
        }

        /// <summary>
        /// Synchronized locks this instance, so concurrent writes from different threads do not
        /// interleave in the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Log(string text)
        {
            bool isTryAgain = false;
            int tryCount = 5;
            Exception lastException = null;

            //do not cache log file name much, since it can change over time!
            string logFullPath = GetLogFullPath();

            // At most five attempts: each failure decrements tryCount and sleeps 50 ms before
            // retrying (four waits, 200 ms in all) until it reaches 0, after which the last
            // exception is reported. FileShare.Read lets other processes read the file while it is
            // open here.
            do
            {
                isTryAgain = false;
                try
                {
                    // Create an instance of StreamWriter to write text to a file.
                    // Allow Accessing/Locking file REAL-TIME. Other processes can read usage logs in the same time.
                    using (FileStream fileStream = File.Open(logFullPath, FileMode.Append, FileAccess.Write, FileShare.Read))
                        using (StreamWriter writer = new StreamWriter(fileStream))
                            writer.WriteLine(text);
                        return;

                }
                catch (Exception e)
                {
                    isTryAgain = ((--tryCount) > 0);
                    if (isTryAgain)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    else
                    {
                        lastException = e;
                    }
                }
            } while (isTryAgain);

            if(lastException != null)
            EventLog.AlternateLog("UsageLog", string.Format("Logging failed. File: '{0}': {1}", logFullPath, lastException.Message) );
        }
    }
}
