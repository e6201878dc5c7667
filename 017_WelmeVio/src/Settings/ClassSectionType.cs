using WelmeVio.Runtime.Remoting;
using WelmeVio.Serialization.Stores;
using WelmeVio.Text;


namespace WelmeVio.Settings {
public enum ClassSectionType { Disabled, ContainedOnly, SingleOnly, SingleOrContained, ByKeyOnly, ByKeyOrContained, NoSection }
}
