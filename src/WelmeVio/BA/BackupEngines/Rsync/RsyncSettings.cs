/*
 * Keeps, for each job key, a directory string recording the last successful run, stored in
 * user-scoped settings. A single shared instance comes from GetInstance, whose first call loads
 * the stored values. LoadSettings also migrates the obsolete Hashtable into the dictionary format
 * and saves it. AddLastSuccessful writes and saves at once, and LookupLastSuccessful reads back
 * without saving.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Collections;
using WelmeVio.Functional;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Rsync
{
    [Serializable]
    [ClassSetting(ClassSectionType.User)]
    internal class RsyncSettings : SettingsBase
    {
        /// <summary>
        /// Read only so older saved data can be carried over; LoadSettings copies it into
        /// newLastSuccessful and then clears it.
        /// </summary>
        [ObsoleteSetting]
        private System.Collections.Hashtable lastSuccessful;

        [Setting]
        private SerializableDictionary<string, string> newLastSuccessful;

        [NonSetting]
        private static RsyncSettings instance;

        /// <summary>
        /// Private, so instances come only from GetInstance; a SerializationException here is
        /// swallowed and the instance is kept.
        /// </summary>
        private RsyncSettings()
        {
            try
            {
                LoadSettings();
            }
            catch (SerializationException)
            {
            }
        }

        public RsyncSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public void AddLastSuccessful(string jobKey, string directory)
        {
            // A repeated key replaces the earlier directory, and saving at once means callers need
            // no separate save.
            this.newLastSuccessful[jobKey] = directory;
            this.SaveSettings();
        }

        public Maybe<string> LookupLastSuccessful(string jobKey)
        {
            if (this.newLastSuccessful.ContainsKey(jobKey))
            {
                return Maybe<string>.Just(this.newLastSuccessful[jobKey]);
            }
            return Maybe<string>.Nothing;
        }

        /// <summary>
        /// Built on the first call only; later calls return the same object without reloading.
        /// </summary>
        public static RsyncSettings GetInstance()
        {
            if (instance == null)
            {
                instance = new RsyncSettings();
            }
            return instance;
        }

        /// <summary>
        /// Declared with new, so a call made through a SettingsBase reference runs the base method
        /// and skips the migration below.
        /// </summary>
        public new void LoadSettings()
        {
            try
            {
                base.LoadSettings();
            }
            catch
            {
            }
            // A null dictionary after loading means nothing in the new format was stored, so old
            // entries are copied, the old field is cleared and the result is saved.
            if (this.newLastSuccessful == null)
            {
                this.newLastSuccessful = new SerializableDictionary<string, string>(this.lastSuccessful);
                this.lastSuccessful = null;
                this.SaveSettings();
            }
        }
    }
}
