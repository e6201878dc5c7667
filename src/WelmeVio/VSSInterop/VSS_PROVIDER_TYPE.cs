/*
 * Provider kinds with explicit values, zero meaning the type is unknown.
 */
namespace WelmeVio.VSSInterop
{
    public enum VSS_PROVIDER_TYPE
    {
        VSS_PROV_UNKNOWN = 0,
        VSS_PROV_SYSTEM = 1,
        VSS_PROV_SOFTWARE = 2,
        VSS_PROV_HARDWARE = 3,
        VSS_PROV_FILESHARE = 4
    }
}
