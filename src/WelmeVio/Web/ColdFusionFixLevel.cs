/*
 * Ordered levels None (0), FileName (1) and All (2), so None is the default.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Configuration;
using Mabry;
using Microsoft.Win32;
using Newtonsoft.Json;
using WelmeVio.Functional;
using WelmeVio.Windows.Automation;
using WelmeVio.WMI;


namespace WelmeVio.Web {
public enum ColdFusionFixLevel { None, FileName, All }
}
