/*
 * Hands out media and cycle icons from an embedded resource set, at 16 or 32 pixels. Each enum
 * overload maps a value to a resource name, and the size overload sends size 32 to the
 * MediaImagesType32 overload. Unlike the other image classes here, nothing is cached, so every
 * call reaches the ResourceManager. A load that throws is logged and answered with a blank 16x16
 * bitmap.
 */
using System;
using System.Drawing;

namespace WelmeVio.BA.Images
{
	/// <summary>
	/// Provide access to the media icons
	/// </summary>
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to schedule display", "")] 
	public class MediaImages
	{
		#region Constructor
		// only static calls
		static MediaImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(MediaImages));

			// Retrieve the media icon images resource
			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.MediaImages.MediaImages", assembly);

			// Static initializers, including ImageFailedText, run before this body, so the format
			// string already has its default when Load is called.
			WelmeVio.Globalization.LocalizedSettings.Load(typeof(MediaImages));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Get 16x16 Media Image indexed by enumeration
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Image GetImage(MediaImagesType type)
		{
			// Several names differ from the enum: dvd and dvdrw map to "cd" and "cdrw", and
			// FlashDrive maps to "USBDriveFlatt". Unlisted values get a blank bitmap.
			switch(type)
			{
				case MediaImagesType.dash:
					return GetImage("dash");
				case MediaImagesType.document:
					return GetImage("document");
				case MediaImagesType.dvd:
					return GetImage("cd");
				case MediaImagesType.dvdrw:
					return GetImage("cdrw");
				case MediaImagesType.FlashDrive:
					return GetImage("USBDriveFlatt");
				case MediaImagesType.GoVault:
					return GetImage("GoVault");
				case MediaImagesType.hardDrive:
					return GetImage("harddisk");
				case MediaImagesType.QuikStor:
					return GetImage("QuikStor");
				case MediaImagesType.rev:
					return GetImage("rev");
				case MediaImagesType.tape:
					return GetImage("tape");
				default:
					return new Bitmap(16,16);
			}
		}

		/// <summary>
		/// Get 32x32 Media Image indexed by enumeration, or 16x16
		/// </summary>
		public static Image GetImage(MediaImagesType type, int size )
		{
			// 16x16 same as default
			if( size == 32 )
			{
				// Only size 32 is treated specially; any other size, such as 48, falls to the
				// 16-pixel overload below. At size 32, types without a 32-pixel image, such as
				// tape, get the hard disk image.
				switch(type)
				{
					case MediaImagesType.FlashDrive:
						return GetImage( MediaImagesType32.FlashDrive );
					case MediaImagesType.hardDrive:
						return GetImage( MediaImagesType32.harddisk );
					case MediaImagesType.QuikStor:
						return GetImage( MediaImagesType32.QuikStor );
					case MediaImagesType.rev:
						return GetImage( MediaImagesType32.rev );
					default:
						return GetImage( MediaImagesType32.harddisk );    
				}
			}
			return GetImage( type );
		}
		/// <summary>
		/// Get Cycle :C Image indexed by enumeration
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Image GetImage(CycleType type)
		{
			// Unlisted cycle values get a new blank 16x16 bitmap rather than a resource lookup.
			switch(type)
			{
				case CycleType.archive:
					return GetImage("archive");
				case CycleType.cycle0:
					return GetImage("cycle0");
				case CycleType.cycle1:
					return GetImage("cycle1");
				case CycleType.cycle2:
					return GetImage("cycle2");
				case CycleType.cycle3:
					return GetImage("cycle3");
				default:
					return new Bitmap(16,16);
			}
		}
		/// <summary>
		/// Returns 32x32 images
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Image GetImage(MediaImagesType32 type)
		{
			// rev maps to "RevDisk32" rather than "rev32", so 32-pixel names cannot be built by
			// appending 32 to the 16-pixel names.
			switch(type)
			{
				case MediaImagesType32.FlashDrive:
					return GetImage("USBDriveFlatt32");
				case MediaImagesType32.harddisk:
					return GetImage("harddisk32");
				case MediaImagesType32.QuikStor:
					return GetImage("QuikStor32");
				case MediaImagesType32.rev:
					return GetImage("RevDisk32");
				default:
					return new Bitmap(16,16);
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Get the image indexed by name
		/// </summary>
		/// <param name="imageName"></param>
		/// <returns></returns>
		private static Image GetImage( string imageName )
		{
			try
			{
				// Returns null, not a blank bitmap, when the name is missing or the resource is
				// not an Image; only exceptions reach the fallback below.
				return resourceManager.GetObject (imageName) as Image;
			}
			catch ( Exception )
			{
				WelmeVio.Logging.EventLog.LogEvent( WelmeVio.Logging.EventLevel.Warning, "MediaImages", string.Format(ImageFailedText, imageName));

				return new Bitmap(16,16);
			}
		}

		#endregion

		#region Member Variables

		/// <summary>
		/// Created once in the static constructor and used by every lookup, with no cache in front
		/// of it.
		/// </summary>
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager;

		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		#endregion
	}
}
