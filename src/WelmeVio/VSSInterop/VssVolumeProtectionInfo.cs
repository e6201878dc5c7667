/*
 * Serializable, read-only record of a volume's VSS protection state, as in the example rows. It
 * holds the protection level, whether the volume was taken offline for protection, the fault type,
 * the failure status, whether an unused diff area exists, and a reserved value. The constructor
 * fixes all six values and the getters only return them, so an instance never changes after
 * creation.
 */
using System;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// The protection-level information structure class. This structure contains data about the status of the volume in regards to VSS protection. 
    /// </summary>
    /// <example>
    ///  Win8+ Example: 
    ///     VSS_SW_PROVIDER_ID\\?\Volume{4a3f5a95-0000-0000-0000-100000000000}\  VSS_PROTECTION_LEVEL_PLUGIN_ORIGINAL  OFF   None    False   0x00000000
    ///  Win7 example:
    ///     VSS_SW_PROVIDER_ID\\?\Volume{354091ed-0000-0000-0000-100000000000}\  VSS_PROTECTION_LEVEL_ORIGINAL          OFF   None    False   0x00000000
    /// </example>
    [Serializable]
    public class VssVolumeProtectionInfo : IVssVolumeProtectionInfo
    {
        /// <summary>
        /// Copies the six values unchanged; FailureStatus is kept as a signed 64-bit number and
        /// Reserved as an unsigned one.
        /// </summary>
        public VssVolumeProtectionInfo( VSS_PROTECTION_LEVEL protectionLevel, bool volumeIsOfflineForProtection, VSS_PROTECTION_FAULT protectionFault, long failureStatus, bool volumeHasUnusedDiffArea, ulong reserved )
        {
            m_protectionLevel = protectionLevel;
            m_volumeIsOfflineForProtection = volumeIsOfflineForProtection;
            m_protectionFault = protectionFault;
            m_failureStatus = failureStatus;
            m_volumeHasUnusedDiffArea = volumeHasUnusedDiffArea;
            m_reserved = reserved;
        }

        public VSS_PROTECTION_LEVEL ProtectionLevel
        {
            get { return m_protectionLevel; }
        }

        public bool VolumeIsOfflineForProtection
        {
            get { return m_volumeIsOfflineForProtection; }
        }

        public VSS_PROTECTION_FAULT ProtectionFault
        {
            get { return m_protectionFault; }
        }

        /// <summary>
        /// Raw failure status number, passed through without interpretation.
        /// </summary>
        public long FailureStatus
        {
            get { return m_failureStatus; }
        }

        public bool VolumeHasUnusedDiffArea
        {
            get { return m_volumeHasUnusedDiffArea; }
        }

        /// <summary>
        /// Returned exactly as received; nothing in this class reads it.
        /// </summary>
        public ulong Reserved
        {
            get { return m_reserved; }
        }

        private VSS_PROTECTION_LEVEL m_protectionLevel;
        private bool m_volumeIsOfflineForProtection;
        private VSS_PROTECTION_FAULT m_protectionFault;
        private long m_failureStatus;
        private bool m_volumeHasUnusedDiffArea;
        private ulong m_reserved;
    }
}
