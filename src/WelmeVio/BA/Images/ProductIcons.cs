/*
 * Provides product icons and logo images from one embedded resource set, with a shared cache.
 * GetIcon and GetImage each map an enum value to a resource name and hand it to a private loader.
 * That loader checks imageHashtable under a lock, then loads the resource, caches non-null results
 * and returns them. Unlike the other image classes, unmatched values and failed loads both return
 * null, so callers must be ready for null.
 */
using System;
using System.Collections;
using System.Drawing;

namespace WelmeVio.BA.Images
{
	#pragma warning disable
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	public class ProductIcons
	{
		#region Constructor

		static ProductIcons()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(ProductIcons));

			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.ProductIcons.ProductIcons", assembly);

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(JobSchedule));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Unlisted values return null without touching the resource set.
		/// </summary>
		public static Icon GetIcon(ProductIconsType iconType)
		{
			switch (iconType)
			{
				case ProductIconsType.PrineRex:
					return GetIcon("PrineRex");
				case ProductIconsType.PrineRexReport:
					return GetIcon("PrineRexReportIcon");
				default:
					return null;
			}
		}

		public static Image GetImage(ProductImageType imageType)
		{
			switch (imageType)
			{
				case ProductImageType.Logo48:
					return GetImage("Logo48");
				case ProductImageType.Logo32:
					return GetImage("Logo32");
				default:
					return null;
			}
		}
		#endregion

		#region Private Methods

		private static Icon GetIcon(string imageName)
		{
			// Icons and Images share imageHashtable keyed by name alone; the cast below holds
			// because the icon names and image names used in this class never overlap.
			lock(imageHashtable)
			{
				if(imageHashtable.ContainsKey(imageName))
				{
					return (Icon) imageHashtable[imageName];
				}
			}
			try
			{
				// The as cast yields null if the resource exists but is not an Icon; like a
				// missing name, that null is returned uncached.
				Icon icon = resourceManager.GetObject(imageName) as Icon;
				if(icon != null)
				{
					imageHashtable.Add(imageName,icon);
				}
				return icon;
			}
			catch(Exception)
			{
				//this is only related to the resource however, not the hashtable
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"ProductIcons", string.Format(ImageFailedText, imageName));
				return null;
			}
		}

		private static Image GetImage(string imageName)
		{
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
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"ProductIcons", string.Format(ImageFailedText, imageName));
				// A failed load returns null here, not a blank bitmap as in the other image
				// classes.
				return null;
			}
		}

		#endregion

		#region Member Variables

		
		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable = new Hashtable();//only load each Image once
		
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager;

		#endregion
	}
}
