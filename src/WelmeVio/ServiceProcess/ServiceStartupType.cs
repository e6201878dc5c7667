/*
 * Service start modes numbered 0 to 4, matching the Windows service start type codes.
 */
using WelmeVio.WMI;


namespace WelmeVio.ServiceProcess {
public enum ServiceStartupType:uint { Boot=0, System=1, Automatic=2, Manual=3, Disabled=4 }
}
