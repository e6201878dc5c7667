/*
 * Maps a value-retriever kind to a new IConfigValueRetriever instance and traces the requested
 * kind first. Callers get null for any value outside the three handled cases.
 */
using WelmeVio.HyperVDocumentator.Utility;

namespace WelmeVio.HyperVDocumentor.Persistance
{
    public class ConfigValueRetrieverFactory
    {
        public static IConfigValueRetriever GetRetierver(ConfigValueRetrieverTypeEnum valueRetrieverType)
        {
            DiagnosticHelperUtility.WriteTraceLine("Value configuration retriever of type:" + valueRetrieverType);
            switch (valueRetrieverType)
            {
                case ConfigValueRetrieverTypeEnum.WMI:
                    return new WmiConfigValueRetriever.WmiConfigValueRetriever();
                case ConfigValueRetrieverTypeEnum.Registry:
                    return new RegistryConfigValueRetriever.RegistryConfigValueRetriever();
                case ConfigValueRetrieverTypeEnum.SystemUserGroupNameSsidlookup:
                    return new SystemUserGroupLookupRetriever.SystemUserGroupLookupRetriever();
                // Only an integer cast outside the enum's three members reaches this, so callers
                // must check for null.
                default:
                    return null;
            }
        }
    }
}
