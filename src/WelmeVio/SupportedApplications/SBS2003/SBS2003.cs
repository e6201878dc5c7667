/*
 * Reports SBS 2003 when WindowsInfo says the system is an SBS edition that predates Vista, and
 * keeps the SmallBusinessServer registry key path.
 */
using System;
using WelmeVio.Win32;
using WelmeVio.SupportedApplications.RemoteInstall;

namespace WelmeVio.SupportedApplications.SBS2003 {
    [Serializable]
    public class SBS2003 {
        public static readonly string SBS2003SoftwareKey = @"SOFTWARE\Microsoft\SmallBusinessServer";       

        public static bool IsSBS2003 {
            get { 
                var sbsVersion = WindowsInfo.Instance;
                return sbsVersion.IsSBS && sbsVersion.PreVista;
            }
        }
    }
}
