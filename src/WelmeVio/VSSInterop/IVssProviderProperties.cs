using System;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// Read-only description of a shadow-copy provider: its id, name and type, its version as a
    /// string and as a Guid, and its class id.
    /// </summary>
    public interface IVssProviderProperties
    {
        Guid ProviderId { get; }

        string ProviderName { get; }

        VSS_PROVIDER_TYPE ProviderType { get; }

        string ProviderVersion { get; }

        Guid ProviderVersionId { get; }

        Guid ClassId { get; }
    }
}
