/*
 * Provides static checks used before backing up a mail server that depend on a client DLL.
 * IsStorageGroupSetUp checks locally and falls back to a detection dialog. CopyDll pulls the DLL
 * from the server's bin folder through an administrative share. IsEsebclidllFileOnServerUsable
 * rejects the server's copy on a 32-bit host when the version string has a given prefix.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Preferences;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using WelmeVio.Web;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.VBUtils;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	[Serializable]
	public class ExchangeController
	{
        const string esebcliFile = "Esebcli2.dll";
        const string startOfExchange2008Version = "version 8";

        public static bool IsStorageGroupSetUp(ServerInfo serverInfo)
        {
            // In support mode the check passes without any DLL check or dialog.
            if (BasicPreferences.SupportMode)
            {
                return true;
            }

            bool result;
			if (ExchangeQuery.CheckExchangeBackupDLL())
            {
                return true;
            }

            bool availableRegistryKey = ExchangeQuery.CheckExchangeRegistryKey();
            using (ExchangeStorageDetectPopup popup = new ExchangeStorageDetectPopup(serverInfo, false, availableRegistryKey))
            {
                // Returns true only when the user closes the dialog with OK.
                result = (popup.ShowDialog() == DialogResult.OK);
            }
            return result;
        }

        public static bool CopyDll(ServerInfo serverInfo)
        {
			//Copy file from Exchange Provider to installation directory
            string sourcePath = @"\\" + serverInfo.Name + @"\" + serverInfo.InstallPath.Replace(':', '$') + @"\bin\";

            NetworkPath networkPath = new NetworkPath(sourcePath, new LogonUPD(true));
            // Connects to the share with logon credentials before any file access below.
            networkPath.NetUse();
            
            bool success = false;
            try
            {
                string sourceFile = System.IO.Path.Combine(sourcePath, esebcliFile);
                string destFile = System.IO.Path.Combine(BasicPreferences.GetInstance().InstallationPath, esebcliFile);
                // An existing local copy is never overwritten, and if the source file is absent
                // nothing is copied.
                if (File.Exists(sourceFile) && !File.Exists(destFile))
                {
                    File.Copy(sourceFile, destFile);
                }
                // True here means only that no exception was thrown, including when nothing was
                // copied.
                success = true;                     
            }
            catch (Exception) 
            {
            }
            return success;
        }        

        public static bool IsEsebclidllFileOnServerUsable(ServerInfo serverInfo, IWin32Window owner)
        { 
            // The comparison ignores case: "Version 8.1" becomes "version 8.1" and matches on a
            // 32-bit host, while a 64-bit host never examines the version.
            if (!WindowsInfo.Instance.Is64Bit && serverInfo.Version.ToLower().StartsWith(startOfExchange2008Version))
            { 
                 using (Exchange08dllPopup popup = new Exchange08dllPopup()) 
                 { 
                     popup.ShowDialog(); 
                 } 
                 return false;
            }

            return true;
        }
   }

}
