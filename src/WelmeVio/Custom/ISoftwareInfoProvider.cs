/*
 * Defines a contract that pairs a string-to-string transform with a registry key path.
 */
namespace WelmeVio.SoftwareInfo {
    public interface ISoftwareInfoProvider {
        string GetTamperResistantValue(string data);

        string RegKeyPath {
            get;
        }
    }
}
