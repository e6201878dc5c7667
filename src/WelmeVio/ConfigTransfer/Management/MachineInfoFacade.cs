/*
 * Reads the primary product key from ProductManager and the string form of this machine's
 * identifier. TemplateLoader refuses to load when that product key is null.
 */
using WelmeVio.Licensing;

namespace WelmeVio.ConfigTransfer.Management
{
    internal class MachineInfoFacade : IMachineInfoFacade
    {
        public string ProductKey
        {
            get
            {
                return ProductManager.GetInstance().PrimaryProductKey;
            }
        }

        public string MachineId
        {
            get
            {
                return MachineIdentifier.ThisMachineIdentifier.ToString();
            }
        }
    }
}
