/*
 * Describes an Rsync server as a fixed backup destination, giving the base class its destination
 * type and the short and long text shown in the interface.
 */
using System;
using System.Windows.Forms;

using System.Runtime.Serialization;

using WelmeVio;
using WelmeVio.BA;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines;

using WelmeVio.Data;
using WelmeVio.Settings;
using WelmeVio.Security;
using WelmeVio.Globalization;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Activities;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
	[Serializable, ClassSetting( WelmeVio.Settings.ClassSectionType.Machine ), IgnoreLocalizedSettings]
	public class RSyncServer : FixedDestination
	{
        /// <summary>
        /// The descriptions are static, so every instance returns the same text through the UI
        /// properties below.
        /// </summary>
        [LocalizedSetting] private static string lsDescriptionLong = "Any machine that can act as an Rsync server";
        [LocalizedSetting] private static string lsDescriptionShort = "Rsync";
        [LocalizedSetting]private static string lsName = "Rsync server";

		/// <summary>
		/// Being protected, this constructor is reachable only from derived classes, which pass
		/// their engine capabilities straight to the base.
		/// </summary>
		protected RSyncServer( EngineCapabilities engineCapabilities ):base( engineCapabilities )
		{
		}

        /// <summary>
        /// Rehydrates a new destination from a serialization stream.
        /// </summary>
        public RSyncServer( SerializationInfo info, StreamingContext context ): base( info, context )
        {
        }
        
        public override GenericMedium CreateTestGenericMedium(){throw new Exception("The method or operation is not implemented.");}
        
        /// <summary>
        /// Reports RSync so callers can tell this destination apart from other fixed destinations.
        /// </summary>
        public override DestinationType DestinationType{get{return DestinationType.RSync;}}
		
		public override string UI_DescriptionLong {get{return lsDescriptionLong;}}
		
		public override string UI_DescriptionShort {get{return lsDescriptionShort;}}
	}
}
