/*
 * Holds one Exchange storage group as settings: its name, logon, mailbox list and an IsActive
 * flag, which starts true.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.UserId;

namespace WelmeVio.BA.BackupSelections {
    [ClassSetting(ClassSectionType.BackupSetting)]
    [Serializable]
    public class ExchangeStorageSelection : SettingsBase {
        [Setting] public string Name;
        [Setting] public string[] MailBoxes;
        [Setting] public LogonUPD Logon;
        [Setting] public bool IsActive = true;

        public ExchangeStorageSelection(string name, LogonUPD logon) {
            Name = name;
            Logon = logon;
        }

        public ExchangeStorageSelection(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #region overrides

        /// <summary>
        /// Only the name counts, compared in lower case, so ExchangeServerSelection.Add treats a
        /// same-named group as already present and copies just its IsActive; a null Name on either
        /// side throws.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType())
                return false;
            var es = obj as ExchangeStorageSelection;
            return (es.Name.ToLower() == Name.ToLower());
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        #endregion overrides
    }
}
