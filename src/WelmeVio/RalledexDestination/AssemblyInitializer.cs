/*
 * Registers Ralledex capabilities with the shared object-keyed capability registry when the
 * assembly is initialized: first an engine capability tied to WinImageEngine, then destination
 * capabilities and a loader capability. Four imaging destinations are each guarded by a boolean
 * from the "Ralledex" config section, and every destination capability offers Mode0 fingerprinting
 * and LZMA compression with AES256 as the default encryption.
 */
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines.WinImage;
using WelmeVio.Config;
using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.Restore.CapabilitiesManagement;
using WelmeVio.Ralledex.Api;

namespace WelmeVio.RalledexDestination {
    using Encryption = WelmeVio.Ralledex.Api.Encryption;
    public class AssemblyInitializer : IDynamicInitializer {
        public void Initialize() {
            // The engine capability is registered without any config check, before any
            // destination.
            CapabilityRegistry<object>.RegisterCapability<RalledexEngineCapability, WinImageEngine>();

            // Each flag passes true as its default value, so a destination is registered unless
            // the config turns it off; setting only RalledexSupportsNAS to false skips just the
            // NAS registration.
            if (ConfigHelper.GetPropertyAsBool("Ralledex", "RalledexSupportsRemovableDiskDrive(RDX)", true)) {
                // This is the only registration that passes true as the first constructor
                // argument, and it offers AES256 as the only encryption choice.
                CapabilityRegistry<object>.RegisterCapability<QuikStorDriveForImaging>(new RalledexDestinationCapability(true, new[] { FingerprintingMode.Mode0 }, FingerprintingMode.Mode0,
                new[] { Compression.LZMA }, Compression.LZMA, new[] { Encryption.AES256 }, Encryption.AES256));
            }
            if (ConfigHelper.GetPropertyAsBool("Ralledex", "RalledexSupportsNAS", true)) {
                // NAS also offers only AES256, with no unencrypted option.
                CapabilityRegistry<object>.RegisterCapability<NASForImaging>(new RalledexDestinationCapability(false, new[] { FingerprintingMode.Mode0 }, FingerprintingMode.Mode0,
                new[] { Compression.LZMA }, Compression.LZMA, new[] { Encryption.AES256 }, Encryption.AES256));
            }
            if (ConfigHelper.GetPropertyAsBool("Ralledex", "RalledexSupportsLocalDirectory", true)) {
                // Local directory imaging also offers Encryption.None, but AES256 stays the
                // default.
                CapabilityRegistry<object>.RegisterCapability<LocalDriveForImaging>(new RalledexDestinationCapability(false, new[] { FingerprintingMode.Mode0 }, FingerprintingMode.Mode0,
                new[] { Compression.LZMA }, Compression.LZMA, new[] { Encryption.None, Encryption.AES256 }, Encryption.AES256));
            }
            if (ConfigHelper.GetPropertyAsBool("Ralledex", "RalledexSupportsHardDrivePoolForImaging(ExternalDisk)", true)) {
                CapabilityRegistry<object>.RegisterCapability<HardDrivePoolForImaging>(new RalledexDestinationCapability(false, new[] { FingerprintingMode.Mode0 }, FingerprintingMode.Mode0,
                new[] { Compression.LZMA }, Compression.LZMA, new[] { Encryption.None, Encryption.AES256 }, Encryption.AES256));
            }

            // Directory backups to a local directory have no config guard and also offer None or
            // AES256.
            CapabilityRegistry<object>.RegisterCapability<LocalDirectoryForDirectory>(new RalledexDestinationCapability(false, new[] { FingerprintingMode.Mode0 }, FingerprintingMode.Mode0,
            new[] { Compression.LZMA }, Compression.LZMA, new[] { Encryption.None , Encryption.AES256}, Encryption.AES256));
            // The loader capability is registered with no settings, apart from any destination
            // flag.
            CapabilityRegistry<object>.RegisterCapability<IDataContainerLoader>(new RalledexLoaderCapability());
        }
    }
}
