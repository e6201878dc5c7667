/*
 * Exposes a bare XML settings file name through one writable static field.
 */
namespace WelmeVio.BA.WebServices.Api
{
    public static class RemoteInstallConstants
    {
        public static string BASettingsFile = "BASettings.xml";
    }
}
