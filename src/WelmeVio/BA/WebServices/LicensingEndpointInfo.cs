using WelmeVio.Config;

namespace WelmeVio.BA.WebServices
{
    static class LicensingEndpointInfo
    {
        /// <summary>
        /// Type of protocol that should be used to communicate to the PrineRex Licensing Web Service
        /// </summary>
        const string ProtocolHttp = "http";
        const string ProtocolHttps = "https";

        public static string EndpointUrl
        {
            get
            {
              var protocol = ConfigHelper.RegistryOnly.GetProperty(string.Empty, "LicensingEndpointProtocol", ProtocolHttps);
                // Lower-casing first means "HTTP" or "Https" in the registry still match the
                // constants below.
                protocol = protocol.ToLower();
                // Any other registry value, including an empty string, falls back to https rather
                // than producing an unusable scheme.
                if (protocol != ProtocolHttp && protocol != ProtocolHttps )
                {
                    protocol = ProtocolHttps;
                }

                return string.Format("{0}://secure.licensing.example/services/interface/index.php", protocol);
            }
        }
    }
}
