using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// What the program keeps between runs: the options of the main window's menus, the recent
    /// files and the saved connections (passwords only encrypted), in Settings.xml in the
    /// settings folder.
    /// </summary>
    public class UGSettings
    {
        public static string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LordaRio");

        public bool ShowMailboxMismatchWarning = true;
        public bool ShowRemoveFolderWarning = true;
        public bool ShowNotificationPanel = true;
        public bool ShowProgressDialog = true;
        public bool ShowFilterPanel;
        public bool TimeGmt;
        public UGController.PstEncodings PstEncoding = UGController.PstEncodings.Unicode;
        public int DeletedItemsMode;
        public int RestorePrefix;
        public bool DisableAutoUpdates;
        public bool UpdateAutomatically;
        public int DbSplitterDistance;
        public int MessagesSplitterDistance;
        public List<string> RecentFiles = new List<string>();
        public List<ConnectInfo> Connections = new List<ConnectInfo>();

        private static string FileName
        {
            get { return Path.Combine(SettingsFolder, "Settings.xml"); }
        }

        /// <summary>
        /// The defaults when there is no file or it can't be read.
        /// </summary>
        public static UGSettings Load()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    using (FileStream stream = File.OpenRead(FileName))
                    {
                        UGSettings settings = (UGSettings)new XmlSerializer(typeof(UGSettings)).Deserialize(stream);
                        settings.Connections.ForEach(c => c.FromFile = true);
                        return settings;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "Settings load error: " + e.Message);
            }
            return new UGSettings();
        }

        public void Save()
        {
            Directory.CreateDirectory(SettingsFolder);
            using (FileStream stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(UGSettings)).Serialize(stream, this);
            }
        }
    }
}
