/*
 * Enum whose two values name config retriever kinds: VM and host security.
 */
namespace WelmeVio.HyperVDocumentor.Persistance
{
    public enum ConfigRetrieverTypeEnum
    {
        VmConfigLocalFileSystem,
        HostSecurityConfigLocalFileSystem
    }
}
