/*
 * Represents an optical disc as a portable medium and adds nothing to its base. One constructor
 * takes a label, and the other rebuilds the disc from serialized data.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupDestinations.Portable {
    /// <summary>
    /// Optical Disc media 
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.Auto)]
	public class OpticalDisc : PortableMedium {
        public OpticalDisc( string label ) : base( label ) { }

        public OpticalDisc( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
    }
}
