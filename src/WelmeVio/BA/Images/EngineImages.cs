/*
 * Supplies the small icon for each engine kind from an embedded resource set, loading each image
 * once and keeping it in a static table keyed by resource name. The enum overload only picks a
 * name. The string overload checks the table under a lock, then loads the image, caches non-null
 * results and returns them. Load failures are logged as warnings and answered with a fresh blank
 * 16x16 bitmap.
 */
using System;
using System.Collections;
using System.Drawing;

namespace WelmeVio.BA.Images
{
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	#pragma warning disable
	[Serializable()]
	public class EngineImages
	{
		#region Constructor

		/// <summary>
		/// Static field initializers, including imageHashtable and ImageFailedText further down,
		/// run before this body, so both are set when Load is called.
		/// </summary>
		static EngineImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(EngineImages));

			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.EngineImages.EngineImages", assembly);

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(EngineImages));
		}

		#endregion

		#region Public Methods

		public static Image GetImage(EngineImagesType type)
		{
			// Resource names follow no single pattern, and "Cloud Backup16" even contains a space,
			// so each must match its resource key exactly; an unmatched enum value maps to
			// "unknown".
			switch(type)
			{
				case EngineImagesType.NTBackup:
					return GetImage("LegacySystemProtection16");  //NTBackup
                case EngineImagesType.WinImage:
					return GetImage("SystemProtection16");
				case EngineImagesType.SharePoint:
					return GetImage("SharePointGlass");
				case EngineImagesType.Exchange:
					return GetImage("ExchangeProtection16");
				case EngineImagesType.FileCopy:
					return GetImage("FileProtection16");
				case EngineImagesType.RSync:
					return GetImage("Rsync16");
				case EngineImagesType.ZIP:
					return GetImage("FileArchiving16");
				case EngineImagesType.SQL:
					return GetImage("SQLProtection16");
                case EngineImagesType.Lazarus:
				    return GetImage("Lazarus16");
                case EngineImagesType.CloudCity:
                    return GetImage("Cloud Backup16");
                default:
					return GetImage("unknown");
			}
		}

		#endregion

		#region Private Methods

		private static Image GetImage(string imageName)
		{
			//Try to get the Image from the hashtable value (if values other than the name are stored, this should be changed)
			//This prevents having to request es and circumventing exeptions on a regular basis
			lock(imageHashtable)
			{
				if(imageHashtable.ContainsKey(imageName))
				{
					return (Image) imageHashtable[imageName];
				}
			}
			try
			{
				// A name absent from the resource set gives null rather than an exception, and
				// that null is passed back to the caller without being cached.
				Image image = resourceManager.GetObject(imageName) as Image;
				if(image != null)
				{
					imageHashtable.Add(imageName,image);
				}
				return image;
			}
			catch(Exception)
			{
				//this is only related to the resource however, not the hashtable
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"BAImages",string.Format(ImageFailedText, imageName));

				return new Bitmap(16,16);
			}
		}


		#endregion

		#region Member Variables

		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable = new Hashtable();//only load each Image once
		
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager;


		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		#endregion
	}
}
