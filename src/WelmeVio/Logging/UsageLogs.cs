/*
 * Finds usage log files in the preferences logs folder by the Usage.*.log mask and decides which
 * are completed, meaning no longer written by a live process. A file counts as completed when it
 * is old enough or when the process id in its name has exited.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;

using WelmeVio.Text;
using WelmeVio.Preferences;

namespace WelmeVio.Logging
{
    public static class UsageLogs
    {
        public static readonly string UsageLogFileNameMask = string.Format("{0}*.log", UsageLog.FileNamePrefix);
        public static IList<string> GetAll()
        {
            var usageFiles = new List<string>();
            string usagePath = BasicPreferences.GetInstance().LogsPath;
            var files = Directory.GetFiles(usagePath, UsageLogFileNameMask);
            foreach(var f in files)
            {
                usageFiles.Add(f);
            }
            return usageFiles; ;
        }

        public static IEnumerable<string> GetCompletedOnly()
        {
            // GetAll runs at once; the completion checks run lazily as the result is enumerated.
            return GetAll().Where(f => IsCompletedLogFile(f));
        }

        public static bool IsCompletedLogFile(string fullpath)
        {
            if( ! File.Exists(fullpath))
            {
                return false;
            }

            try
            {
                //if the log is too old, then it is considered completed
                if ((DateTime.UtcNow - File.GetCreationTimeUtc(fullpath)) > (UsageLog.LogTimeSpanLimit + TimeSpan.FromHours(1)) )
                {
                    return true;
                }

                int processId = UsageLogReader.GetProcessIdFromUsageLogName(fullpath);
                if(processId != 0)
                {
                    bool hasExited = false;
                    // GetProcessById throws when no process has that id, which also counts as
                    // exited; an id of 0, from a name without a number, leaves only the age test.
                    try
                    {
                        Process proc = Process.GetProcessById(processId);
                        hasExited = proc.HasExited;
                    }
                    catch (Exception)
                    {
                        hasExited = true;
                    }

                    if (hasExited)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("UsageLogs", string.Format("{0}: {1}", "IsCompletedLogFile", e.Message));
            }
            return false;
        }

    }
}
