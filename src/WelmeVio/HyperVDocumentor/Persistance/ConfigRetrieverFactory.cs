using WelmeVio.HyperVDocumentator.Utility;

namespace WelmeVio.HyperVDocumentor.Persistance
{
    public class ConfigRetrieverFactory
    {
        /// <summary>
        /// Gives a cursor over the configuration XML files of the kind asked for, found under the
        /// path; an enum value without a case returns null.
        /// </summary>
        public static IConfigXmlRetriever GetRetierver(ConfigRetrieverTypeEnum retrieverType, string path)
        {
            DiagnosticHelperUtility.WriteTraceLine("Configuration retriever of type:" + retrieverType + " for path:" + path);
            switch (retrieverType)
            {
                case ConfigRetrieverTypeEnum.VmConfigLocalFileSystem:
                case ConfigRetrieverTypeEnum.HostSecurityConfigLocalFileSystem:
                    return new LocalFileSystemConfigXmlRetriever.LocalFileSystemConfigXmlRetriever(path);
                default:
                    return null;
            }
        }
    }
}
