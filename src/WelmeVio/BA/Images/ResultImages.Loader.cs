using System;
using System.Collections;
using System.Drawing;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.Images
{
	/// <summary>
	/// The pictures of results, loaded once from the embedded resource sets and cached; a picture
	/// that is missing comes back as a blank bitmap of its size.
	/// </summary>
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")]
	public class ResultImages
	{
		static ResultImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(ResultImages));
			resourceManager16 = new System.Resources.ResourceManager("WelmeVio.BA.Images.ResultImages.s16.s16", assembly);
			resourceManager32 = new System.Resources.ResourceManager("WelmeVio.BA.Images.ResultImages.s32.s32", assembly);
			WelmeVio.Globalization.LocalizedSettings.Load(typeof(ResultImages));
		}

		public static Image GetImage(ResultImagesType status)
		{
			return GetImage(status.ToString(), 16);
		}

		public static Image GetImage(ResultImagesType32 status)
		{
			return GetImage(status.ToString(), 32);
		}

		public static Image GetImage(BackupReportStatus status)
		{
			switch (status)
			{
				case BackupReportStatus.None:
					return GetImage(ResultImagesType.None);
				case BackupReportStatus.Skipped:
					return GetImage(ResultImagesType.Skipped);
				case BackupReportStatus.Success:
					return GetImage(ResultImagesType.Success);
				case BackupReportStatus.MinorWarnings:
					return GetImage(ResultImagesType.MinorWarning);
				case BackupReportStatus.MajorWarnings:
					return GetImage(ResultImagesType.MajorWarning);
				case BackupReportStatus.Errors:
					return GetImage(ResultImagesType.Failure);
				case BackupReportStatus.Cancelled:
					return GetImage(ResultImagesType.Aborted);
				default:
					return GetImage(ResultImagesType.Unknown);
			}
		}

		private static Image GetImage(string imageName, int size)
		{
			string imageInHash = imageName + size.ToString();
			lock (imageHashtable)
			{
				if (imageHashtable.ContainsKey(imageInHash))
				{
					return (Image)imageHashtable[imageInHash];
				}
			}
			Image image = null;
			try
			{
				image = (size == 32 ? resourceManager32 : resourceManager16).GetObject(imageName) as Image;
			}
			catch (Exception)
			{
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning, "ResultImages", string.Format(ImageFailedText, imageName));
			}
			if (image == null)
			{
				image = new Bitmap(size, size);
			}
			lock (imageHashtable)
			{
				imageHashtable[imageInHash] = image;
			}
			return image;
		}

		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText = "Failed to load image {0}";

		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable = new Hashtable();

		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager16;

		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager32;
	}
}
