using System;
using System.Collections;
using System.Drawing;

namespace WelmeVio.BA.Images
{

	#pragma warning disable
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	public class GeneralImages
	{
		#region Constructor

		/// <summary>
		/// Binds the embedded resource set and loads the localized failure text once, before first
		/// use.
		/// </summary>
		static GeneralImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(GeneralImages));
			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.GeneralImages.GeneralImages", assembly);

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(GeneralImages));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// An unlisted type returns the Unknown image from ResultImages, not a blank bitmap, so the
		/// picture comes from a different resource set.
		/// </summary>
		public static Image GetImage(GeneralImagesType imageType)
		{
			switch(imageType)
			{
				case GeneralImagesType.key:
					return GetImage("key1");
				case GeneralImagesType.cancel:
					return GetImage("cancel");
				default:
					return ResultImages.GetImage(ResultImagesType.Unknown);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Cached per resource name. A missing name gives null and is not cached. An exception is
		/// logged as a Warning and gives a blank 16x16 bitmap.
		/// </summary>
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
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"GeneralImages",string.Format(ImageFailedText, imageName));
				return new Bitmap(16,16);
			}
		}

		#endregion

		#region Member Variables

		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable		= new Hashtable();//only load each Image once
		
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager;

		#endregion
	}
}
