/*
 * Reads its switches once, in the constructor, from the appSettings of a config file named after
 * the executing assembly, and uses them to filter AddEvent by an enabled flag and two level bit
 * masks. A missing key, an unparsable value or a missing config file leaves the defaults:
 * disabled, with both masks zero, which lets no level through. Each member that reads or manages
 * log files throws InvalidOperationException, and the verbose-logging members do nothing and
 * report DateTime.MinValue.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.IO;
using System.Security.Permissions;
using System.Resources;

namespace WelmeVio.Logging
{
    [Serializable]
    class DebugLog : IEventLogger
    {
        private bool isLogEnabled;
        public bool IsLogEnabled
        {
            get { return this.isLogEnabled; }
        }

        private EventLevelView eventLevel;
        public EventLevelView EventLevel
        {
            get { return this.eventLevel; }
        }

        private ErrorLevelView errorLevel;
        public ErrorLevelView ErrorLevel
        {
            get { return this.errorLevel; }
        }

        /// <summary>
        /// Returns null when no file named after the assembly path plus ".config" sits beside the
        /// assembly, so callers must check before use.
        /// </summary>
        public static AppSettingsSection GetAppSettings()
        {
            AppSettingsSection appSettings = null;

            // Get the location of the executing assembly
            string exeFile = Assembly.GetExecutingAssembly().Location;
            if (File.Exists(exeFile + ".config"))
            {
                // Read the appSettings from the config file
                appSettings = ConfigurationManager.OpenExeConfiguration(exeFile).AppSettings;
            }

            return appSettings;
        }

        /// <summary>
        /// Each key is read in its own try, so one bad value keeps its field at the default without
        /// blocking the others; failures outside those blocks go to the console.
        /// </summary>
        public DebugLog()
        {
            try
            {
                AppSettingsSection appSettings = GetAppSettings();
                if (appSettings != null)
                {
                    // Get a list of appSettings keys
                    List<string> SettingKeys = new List<string>(appSettings.Settings.AllKeys);
                    string key;

                    // Set various settings from values in dictionary
                    if (SettingKeys.Contains(key = "DebugLog.IsLogEnabled"))
                    {
                        try
                        {
                            // Any value whose upper-cased form starts with T enables logging, for
                            // example true or T; anything else, including an empty value, disables
                            // it.
                            this.isLogEnabled = (appSettings.Settings[key].Value.ToUpper().StartsWith("T"));
                        }
                        catch { }
                    }

                    if (SettingKeys.Contains(key = "DebugLog.EventLevel"))
                    {
                        try
                        {
                            // Parsing ignores case here, unlike the level lookup in
                            // ShouldLogThisLevel.
                            this.eventLevel = (EventLevelView)Enum.Parse(typeof(EventLevelView), appSettings.Settings[key].Value, true);
                        }
                        catch { }
                    }

                    if (SettingKeys.Contains(key = "DebugLog.ErrorLevel"))
                    {
                        try
                        {
                            this.errorLevel = (ErrorLevelView)Enum.Parse(typeof(ErrorLevelView), appSettings.Settings[key].Value, true);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        public bool IsEnabled
        {
            get { return this.IsLogEnabled; }
        }

        public void AddEvent(string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context)
        {
            // Disabled logging or a filtered-out level returns before any entry is built.
            if (!this.IsLogEnabled || !this.ShouldLogThisLevel(level))
            {
                return;
            }

            // The id is the tick count modulo int.MaxValue, which keeps it inside the int range
            // before the cast.
            StandardLogEntry evt = new StandardLogEntry((int)(DateTimeEx.Now.Ticks % int.MaxValue), level, category, title, description, errorNumber, exception, attachments, context);

        }

        public string[] GetLogFiles()
        {
            // Logging to file not supported
            throw new InvalidOperationException();
        }

        public bool DeleteAll()
        {
            // Logging to file not supported
            throw new InvalidOperationException();
        }

        public void Rotate()
        {
            // Logging to file not supported
            throw new InvalidOperationException();
        }

        public ILogEntry[] GetCurrentEntries(int num)
        {
            // Logging to file not supported
            throw new InvalidOperationException();
        }

        public DateTime GetLastUpdatedTime()
        {
            // Logging to file not supported
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Takes a level name, looks it up first in EventLevel and then in ErrorLevel, and passes
        /// it when its value shares at least one bit with the matching configured mask; a level
        /// worth 4 against a mask of 6 gives 4 &amp; 6 = 4, so true, while against a mask of 3 it
        /// gives 0, so false. The name lookup is case-sensitive, and unknown names return false.
        /// </summary>
        public bool ShouldLogThisLevel(string level)
        {
            if (Enum.IsDefined(typeof(EventLevel), level))
            {
                return ((int)(EventLevel)Enum.Parse(typeof(EventLevel), level) & (int)this.EventLevel) > 0;
            }
            else if (Enum.IsDefined(typeof(ErrorLevel), level))
            {
                return ((int)(ErrorLevel)Enum.Parse(typeof(ErrorLevel), level) & (int)this.ErrorLevel) > 0;
            }

            return false;
        }

        public DateTime EnableVerboseLogging()
        {
            return DateTime.MinValue;
        }

        public void DisableVerboseLogging()
        {
        }

        public DateTime GetVerboseLoggingExpiry()
        {
            return DateTime.MinValue;
        }
    }
}
