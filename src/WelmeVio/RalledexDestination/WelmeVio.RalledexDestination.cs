/*
 * Declares the names of the Ralledex configuration section and its setting keys, plus two
 * capability types that describe Ralledex as a backup engine and as a backup destination. The
 * destination capability records which fingerprinting modes, compression types and encryption
 * types are offered, and which one of each is the default, all held in settable properties. Its
 * constructors chain: the parameterless one and the seven-argument one both route through the
 * single-argument constructor before anything else runs.
 */
using System;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.Ralledex.Api;

namespace WelmeVio.RalledexDestination
{
    using Encryption = WelmeVio.Ralledex.Api.Encryption;

    public class RalledexDestinationConfig
    {
        /// <summary>
        /// Section name under which the keys below are grouped. Every key here is a const, so its
        /// text is compiled into each assembly that reads it, and changing a value means rebuilding
        /// those callers as well.
        /// </summary>
        public const string ConfigurationSection = "Ralledex";

        public const string DisableRalledexContainer = "DisableRalledexContainer";

        /// <summary>
        /// Key text includes the parenthesised part, so lookups must match the whole string
        /// verbatim.
        /// </summary>
        public const string RemovableDiskDrive = "RalledexSupportsRemovableDiskDrive(RDX)";

        public const string NAS = "RalledexSupportsNAS";

        public const string LocalDirectory = "RalledexSupportsLocalDirectory";

        public const string HardDrivePoolForImaging = "RalledexSupportsHardDrivePoolForImaging(ExternalDisk)";

        public const string FileSystemFolder = "RalledexFileSystemFolder";

        public const string RepositoryRelativePathTemplate = "RalledexRepositoryRelativePathTemplate";

        public const string FingerprintingMode = "FingerprintingMode";

        public const string Encryption = "Encryption";

        public const string Compression = "Compression";
        
        public const string DefaultVirtualSize = "DefaultVirtualSizeGB";

        public const string MaxVirtualSize = "MaxVirtualSizeGB";

        public const string LowMemoryMode = "LowMemoryMode";

        public const string VDRemovable = "VDRemovable";

        public const string VDSectorSize = "VDSectorSize";

        public const string VDReadonly = "VDReadonly";

        public const string VDForceDisconnect = "VDForceDisconnect";

        /// <summary>
        /// Key spellings such as Avaliable are the stored key text, so correcting them would stop
        /// existing settings from being found.
        /// </summary>
        public const string AvaliableFingerprintingMode = "AvaliableFingerprintingModes";

        public const string DefaultFingerprintingMode = "DefaultFingerprintingMode";

        public const string AvaliableCompressionTypes = "AvaliableCompressionTypes";

        public const string DefaultCompressionType = "DefaultCompressionType";

        public const string AvailableEncryptionTypes = "AvailableEncryptionTypes";

        public const string DefaultEncryptionType = "DefaultEncryptionType";

        public const string AllowFingerprintingModeSelection = "AllowFingerprintingModeSelection";

        public const string AllowPathSelection = "AllowPathSelection";

        public const string AllowSettingSize = "AllowSettingSize";

        public const string OperationProgressCheckInterval = "OperationProgressCheckInterval";


        /// <summary>
        /// Holds only the comma, in the char-array form that string.Split accepts for list-valued
        /// settings.
        /// </summary>
        public static readonly Char[] ConfigListSeparators = new Char[] { ',' };

        public RalledexDestinationConfig()
        {
        }
    }

    /// <summary>
    /// Adds no members of its own, so everything it exposes comes from CapabilityBase for
    /// BackupEngine.
    /// </summary>
    public class RalledexEngineCapability : CapabilityBase<BackupEngine>
    {
    }

    public partial class RalledexDestinationCapability : CapabilityBase<BackupDestination>
    {
        /// <summary>
        /// Passes false as selectedByDefault and sets none of the six mode, type or default
        /// properties here.
        /// </summary>
        public RalledexDestinationCapability() : this(false) { }

        /// <summary>
        /// Runs the single-argument constructor first, then assigns the six properties, so these
        /// values overwrite anything that constructor set. The arrays are stored as references, so
        /// later changes to a caller's array show through these properties.
        /// </summary>
        public RalledexDestinationCapability(Boolean selectedByDefault, 
            FingerprintingMode[] supportedFingerprintingModes, FingerprintingMode deafultFingerprintingMode,
            Compression[] supportedCompressionTypes, Compression defaultCompressionType,
            Encryption[] supportedEncryptionTypes, Encryption defaultEncryptionType) : this(selectedByDefault)
        {
            this.SupportedFingerprintingModes = supportedFingerprintingModes;
            this.DefaultFingerprintingMode = deafultFingerprintingMode;
            this.SupportedCompressionTypes = supportedCompressionTypes;
            this.DefaultCompression = defaultCompressionType;
            this.SupportedEncryptionTypes = supportedEncryptionTypes;
            this.DefaultEncryption = defaultEncryptionType;
        }

        public Boolean SelectedByDefault 
        { 
            get;
            set;
        }

        public FingerprintingMode[] SupportedFingerprintingModes
        {
            get;
            set;
        }

        public FingerprintingMode DefaultFingerprintingMode
        {
            get;
            set;
        }

        public Compression[] SupportedCompressionTypes
        {
            get;
            set;
        }

        public Compression DefaultCompression   
        { 
            get; 
            set; 
        }

        public Encryption[] SupportedEncryptionTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Encryption here is the Ralledex API type brought in by the namespace alias, not the
        /// Encryption key string in RalledexDestinationConfig.
        /// </summary>
        public Encryption DefaultEncryption   
        { 
            get; 
            set; 
        }
    }
}
