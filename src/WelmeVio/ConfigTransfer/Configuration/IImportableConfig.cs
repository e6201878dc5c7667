/*
 * Contract for template sections that can apply themselves to the application's settings.
 */
namespace WelmeVio.ConfigTransfer.Configuration
{
    public interface IImportableConfig
    {
        void Import();
    }
}
