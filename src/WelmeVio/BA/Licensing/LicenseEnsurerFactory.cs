using System;

namespace WelmeVio.BA.Licensing
{
    public static class LicenseEnsurerFactory
    {
        public static ILicenseEnsurer Create()
        {
            // The type is resolved by name from the library (WelmeVio) at run time, so renaming
            // or moving that class breaks this only when Create is called.
            return (ILicenseEnsurer) Activator.CreateInstance(
                Type.GetType("PrineRex.UI.ContentPanels.GlobalSettings.Activation.LicenseEnsurer,WelmeVio")
            );
        }
    }
}
