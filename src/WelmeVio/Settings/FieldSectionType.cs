/*
 * Two values, External (0, and so the default) and Internal (1).
 */
using WelmeVio.Runtime.Remoting;
using WelmeVio.Serialization.Stores;
using WelmeVio.Text;
using WelmeVio.WMI;


namespace WelmeVio.Settings {
public enum FieldSectionType { External, Internal }
}
