/*
 * Parses and builds a 25-character configuration code of the form VV-DDDDDDDD-FFRRRRRR-HHHH: a hex
 * version, an 8-character date, hex flags followed by six reserved hex digits, and a 4-character
 * hash. Only the code string is stored as a setting. The version, date and flags are rebuilt from
 * it both in the constructor and after deserialization. A null code, a wrong length or a hash
 * mismatch throws BadlyFormedActivationCodeException. Generate builds a code from the current time
 * and the host OS flags, then passes it through the same parsing.
 */
using WelmeVio.Licensing.Helpers;
using WelmeVio.SupportedApplications;
using WelmeVio.Settings;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace WelmeVio.Licensing
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class ConfigurationInfo : SettingsBase
    {
        //FORMAT:
        //  SuiteVersion ? 2 hex chars  
        //  -
        //  Date = 8 chars
        //  -
        //  Flags = 2 hex chars
        //  Dummy = 6 hex chars - reserved for future use
        //  -
        //  Hash = 4 chars
        public const string CodeSeparator = "-";
        public const int VERSION_NUMBER = 2;
        /// <summary>
        /// 25 = 2 + 1 + 8 + 1 + 8 + 1 + 4: version, dash, date, dash, flags plus reserved digits,
        /// dash, hash.
        /// </summary>
        private const int CONFIGURATION_INFO_LENGTH = 25;

        /// <summary>
        /// Derived fields are marked NonSetting because they are recomputed from configurationCode
        /// rather than persisted.
        /// </summary>
        [NonSetting]
        private byte versionNumber;
        [NonSetting]
        private MiniDateTime generationDate;
        [NonSetting]
        private short flags;
        [Setting]
        private string configurationCode;

        public string Code { get { return configurationCode; } }

        public byte VersionNumber { get { return versionNumber; } }

        public MiniDateTime GenerationDate { get { return generationDate; } }

        internal short FlagsInternal { get { return flags; } }

        public ConfigurationFlags Flags { get { return GetFlags(flags); } }

        public ConfigurationInfo(string configurationCode)
        {
            this.configurationCode = configurationCode;
            DetermineFeaturesFromTheCode();
        }

        /// <summary>
        /// The derived fields stay unset here; OnDeserialization fills them once deserialization
        /// completes.
        /// </summary>
        public ConfigurationInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            DetermineFeaturesFromTheCode();
        }

        private void DetermineFeaturesFromTheCode()
        {
            if (configurationCode == null || configurationCode.Length != CONFIGURATION_INFO_LENGTH)
                throw new BadlyFormedActivationCodeException();

            byte _versionNumber;
            MiniDateTime miniDateTime;
            short _flags;
            // Field offsets: version at 0, date at 3, flags at 12, reserved digits at 14, hash at
            // 21.
            var idx = 0;

            //Get current prod version
            int length = 2;
            _versionNumber = (byte)ActivationCode.ExtractNumberFromCode(configurationCode, idx, length);
            idx += length + 1; // + "-" char
            //Get date of activation
            length = 8;
            miniDateTime = new MiniDateTime(configurationCode.Substring(idx, length));
            idx += length + 1; // + "-" char
            //Get flags 
            length = 2;
            _flags = (short)ActivationCode.ExtractNumberFromCode(configurationCode, idx, length);
            idx += length;
            // The six reserved digits are skipped without being read, so they affect only the hash
            // check.
            length = 6;
            idx += length + 1; // + "-" char
            //Check if hash matches
            length = 4;
            // The hash covers the 21 characters before the hash with dashes removed (18
            // characters), which is the same input Generate hashes.
            var generatedHash = MiniHash.GetHash(configurationCode.Substring(0, 21).Replace("-", ""), new[] { 5, 6, 10, 17 });
            if (generatedHash != configurationCode.Substring(idx, length))
                throw new BadlyFormedActivationCodeException();

            // Fields are assigned only after the hash check passes, so a rejected code changes
            // none of them.
            versionNumber = _versionNumber;
            generationDate = miniDateTime;
            flags = _flags;
        }

        private ConfigurationFlags GetFlags(short flags)
        {
            short rem;
            return GetFlags(flags, out rem);
        }

        private ConfigurationFlags GetFlags(short flags, out short remainder)
        {
            var result = ConfigurationFlags.None;

            foreach (ConfigurationFlags value in Enum.GetValues(typeof(ConfigurationFlags)))
            {
                // Each defined enum value that shares any bit with flags is added, so a multi-bit
                // value is added even when only some of its bits are set.
                if ((flags & (short)value) > 0) // If the bit is set
                    result |= value;
            }

            // Bits not covered by any matched value end up here; for example, flags 0x05 with only
            // 0x01 defined gives result 0x01 and remainder 0x04.
            remainder = (short)(flags & ~((short)result));

            return result;
        }

        private static ConfigurationFlags GetCurrentFlags()
        {
            var flags = ConfigurationFlags.None;

            if (WindowsInfo.Instance.IsWorkstationOS)
                flags |= ConfigurationFlags.WorkstationOnly;

            return flags;
        }

        public static ConfigurationInfo Generate()
        {
            // Set to the current time before its string form is written as the 8-character date
            // field.
            var miniDateNow = new MiniDateTime("0");
            miniDateNow.Set(DateTimeEx.Now);

            var sb = new StringBuilder();

            //Current SuiteVersion
            sb.Append(ActivationCode.EncodeNumberInHex(1, 2));
            sb.Append(CodeSeparator);
            // DateTime
            sb.Append(miniDateNow.ToString());
            sb.Append(CodeSeparator);
            //Flags
            var flags = GetCurrentFlags();
            sb.Append(ActivationCode.EncodeNumberInHex((short)flags, 2));
            //Dummy 
            sb.Append(ActivationCode.EncodeNumberInHex(0, 6));
            sb.Append(CodeSeparator);
            //Hash
            var hashContent = sb.ToString().Replace(CodeSeparator, "");
            sb.Append(MiniHash.GetHash(hashContent, new[] { 5, 6, 10, 17 }));

            // Going through the parsing constructor re-validates the length and hash just built
            // and fills the derived fields.
            return new ConfigurationInfo(sb.ToString());
        }
    }
}
