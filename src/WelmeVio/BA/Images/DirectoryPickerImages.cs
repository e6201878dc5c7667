/*
 * Maps each directory-picker icon kind to an embedded image and keeps every loaded image in a
 * static table keyed by resource name. The public GetImage turns an enum value into a resource
 * name and hands it to the private GetImage. That method answers from imageHashtable when it can,
 * or else loads the image through the ResourceManager built in the static constructor and stores
 * any non-null result. A load that throws is logged with ImageFailedText and answered with a new
 * blank 16x16 bitmap, which is not cached.
 */
using System;
using System.Drawing;
using System.Collections;


namespace WelmeVio.BA.Images
{

	#pragma warning disable
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	public class DirectoryPickerImages
	{
		/// <summary>
		/// Every image in this class is read through this resource set, which is created once in
		/// the static constructor.
		/// </summary>
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager;

		/// <summary>
		/// Constructor
		/// </summary>
		static DirectoryPickerImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(DirectoryPickerImages));

			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.DirectoryPickerImages.DirectoryPickerImages", assembly);

			// Static field initializers run before this body, even those declared further down, so
			// imageHashtable and ImageFailedText already hold their defaults when Load is called.
			WelmeVio.Globalization.LocalizedSettings.Load(typeof(DirectoryPickerImages));
		}

		/// <summary>
		/// Format string with one placeholder, filled with the resource name when a load throws.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		/// <summary>
		/// Keyed by resource name and holding only images that loaded as non-null, so a missing
		/// name is asked of the ResourceManager again on every call.
		/// </summary>
		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable		= new Hashtable();//only load each Image once

		public static Image GetImage(DirectoryPickerImagesType type)
		{
			// Enum values outside the listed cases, including integers cast to the enum, fall
			// through to the "unknown" resource.
			switch(type)
			{
				case DirectoryPickerImagesType.BlueDrive:
					return GetImage("blue_harddisk");
				case DirectoryPickerImagesType.OrangeDrive:
					return GetImage("orange_harddisk");
				case DirectoryPickerImagesType.GreenDrive:
					return GetImage("green_harddisk");
				case DirectoryPickerImagesType.BlueNetworkDrive:
					return GetImage("blue_harddisk_network");
				case DirectoryPickerImagesType.OrangeNetworkDrive:
					return GetImage("orange_harddisk_network");
				case DirectoryPickerImagesType.GreenNetworkDrive:
					return GetImage("green_harddisk_network");
				case DirectoryPickerImagesType.BlueFolder:
					return GetImage("blue_folder_closed");
				case DirectoryPickerImagesType.OrangeFolder:
					return GetImage("orange_folder_closed");
				case DirectoryPickerImagesType.GreenFolder:
					return GetImage("green_folder_closed");
				case DirectoryPickerImagesType.YellowFolder:
					return GetImage("yellow_folder_closed");
				case DirectoryPickerImagesType.PurpleFolder:
					return GetImage("purple_folder_closed");
				case DirectoryPickerImagesType.GreyFolder:
					return GetImage("grey_folder_closed");
				case DirectoryPickerImagesType.Document:
					return GetImage("document");
				case DirectoryPickerImagesType.GreyDocument:
					return GetImage("grey_document");
				default:
					return GetImage("unknown");
			}
		}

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
				// GetObject yields null for a name not in the resource set, and the as cast yields
				// null for a resource that is not an Image; in both cases null is returned
				// uncached.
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
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"DPImages", string.Format(ImageFailedText, imageName));
				return new Bitmap(16,16);
			}
		}
	}
}
