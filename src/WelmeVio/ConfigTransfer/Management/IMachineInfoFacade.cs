/*
 * Read-only access to a product key and a machine identifier.
 */
namespace WelmeVio.ConfigTransfer.Management
{
    public interface IMachineInfoFacade
    {
        string ProductKey { get; }
        string MachineId { get; }
    }
}
