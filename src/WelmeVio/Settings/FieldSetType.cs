/*
 * The field sets run from All (0) to TargetedLocalized (5); each alias takes Normal's 1 except
 * Any, which is 0, so an unset value means All.
 */
using WelmeVio.Runtime.Remoting;
using WelmeVio.Text;
using WelmeVio.WMI;


namespace WelmeVio.Settings {
/// <summary>
/// Which fields of a settings class a load or save covers: instance settings (All, Normal, and
/// Default, the defaults saved for the class), static settings, or localized strings. The
/// other names are aliases of Normal (All for Any) that the callers use for the instance settings.
/// </summary>
public enum FieldSetType { All, Normal, Default, Static, Localized, TargetedLocalized,
	Settings=Normal, SettingsFile=Normal, ExternalTextFile=Normal, OldItems=Normal, User=Normal, Instance=Normal, Any=All }
}
