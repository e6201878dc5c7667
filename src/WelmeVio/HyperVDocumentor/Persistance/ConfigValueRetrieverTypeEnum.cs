/*
 * Selects which IConfigValueRetriever implementation the factory creates.
 */
namespace WelmeVio.HyperVDocumentor.Persistance
{
    public enum ConfigValueRetrieverTypeEnum
    {
        WMI,
        Registry,
        SystemUserGroupNameSsidlookup
    }
}
