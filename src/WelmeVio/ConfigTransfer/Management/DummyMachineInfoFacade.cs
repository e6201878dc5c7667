/*
 * Supplies empty strings for the product key and machine ID; an empty product key passes
 * TemplateLoader's null check.
 */
namespace WelmeVio.ConfigTransfer.Management
{
    internal class DummyMachineInfoFacade : IMachineInfoFacade
    {
        public string ProductKey
        {
            get
            {
                return string.Empty;
            }
        }

        public string MachineId
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
