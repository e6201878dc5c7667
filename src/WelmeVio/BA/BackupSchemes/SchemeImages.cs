/*
 * Maps a storage type to an image held in the MediaIcons resources and caches each image that
 * loads, keyed by name, in a shared Hashtable. The static constructor creates the resource manager
 * and loads the localized failure text before any lookup runs. A lookup checks the cache under a
 * lock, then loads from resources on a miss. A load exception is logged as a warning and yields
 * null.
 */
using System;
using System.Collections;
using System.Drawing;
using WelmeVio.BA.BackupSchemes.Resources;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
	[ Serializable,
	SettingContext( "Messages relating to image loading", "" ) ]
	public class SchemeImages
	{
		[ NonSetting ]
        static System.Resources.ResourceManager resourceManager;
		[ NonSetting ]
        static Hashtable imageHashtable = new Hashtable();

		[LocalizedSetting]
		static string ImageFailedText = "Failed to load image {0}";

		static SchemeImages()
		{
			resourceManager = new System.Resources.ResourceManager( typeof( MediaIcons ) );
			LocalizedSettings.Load( typeof( SchemeImages ) );
		}

		public static Image GetImage( StorageType storageType )
		{
			// Onsite maps to "cycle3", offsite to "cycle2" and archive to "cycle1".
			switch ( storageType )
			{
				case StorageType.onsite:
                    return GetImage( "cycle3" );
				case StorageType.offsite:
                    return GetImage("cycle2");
				case StorageType.archive:
                    return GetImage("cycle1");
				default:
					// Any other value returns null without touching the cache or the resources.
					return null;
			}
		}

		private static Image GetImage( string imageName )
		{
			lock ( imageHashtable )
			{
				if ( imageHashtable.ContainsKey( imageName ) )
				{
					return (Image)imageHashtable[ imageName ];
				}
			}
		
			try
			{
				Image image = resourceManager.GetObject( imageName ) as Image;

				// A null result is not cached, so a missing resource is looked up again on every
				// call.
				if ( image != null )
				{
					imageHashtable.Add( imageName , image );
				}

				return image;
			}
			catch ( Exception )
			{
				EventLog.LogEvent( EventLevel.Warning , "UI Images" , string.Format( ImageFailedText , imageName ) );
			}

			return null;
		}
	}
}
