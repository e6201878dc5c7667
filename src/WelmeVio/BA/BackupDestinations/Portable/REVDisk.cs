/*
 * Declares a serializable backup destination type that adds no members of its own, only passing
 * both constructors' arguments to PortableMedium.
 */
using System;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	[Serializable]
	[WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.BackupDestination)]
	public class REVDisk : PortableMedium
	{
        public REVDisk(string label): base(label)
		{
		}

        /// <summary>
        /// Matches the ISerializable deserialization constructor signature, and all restoring of
        /// state is left to the base constructor.
        /// </summary>
        public REVDisk(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
		{
		}
	}
}
