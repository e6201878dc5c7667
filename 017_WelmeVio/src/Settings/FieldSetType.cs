using WelmeVio.Runtime.Remoting;
using WelmeVio.Text;
using WelmeVio.WMI;


namespace WelmeVio.Settings {
public enum FieldSetType { All, Normal, Default, Static, Localized, TargetedLocalized }
}
