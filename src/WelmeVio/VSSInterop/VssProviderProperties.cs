/*
 * Holds one VSS provider's ID, name, type, version and class ID. All values come in through the
 * constructor, and the setters are private.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public class VssProviderProperties : IVssProviderProperties
    {
        public Guid ProviderId { get; private set; }

        public string ProviderName { get; private set; }

        public VSS_PROVIDER_TYPE ProviderType { get; private set; }

        public string ProviderVersion { get; private set; }

        public Guid ProviderVersionId { get; private set; }

        public Guid ClassId { get; private set; }


        /// <summary>
        /// Copies each argument into the matching property unchanged and without checks, so a null
        /// name or version stays null.
        /// </summary>
        public VssProviderProperties( Guid providerId, string providerName, VSS_PROVIDER_TYPE providerType, string providerVersion, Guid providerVersionId, Guid classId )
        {
            ProviderId = providerId;
            ProviderName = providerName;
            ProviderType = providerType;
            ProviderVersion = providerVersion;
            ProviderVersionId = providerVersionId;
            ClassId = classId;
        }
    }
}
