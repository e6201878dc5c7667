/*
 * Provides schedule and backup-type icons from an embedded resource set. Two overloads translate
 * BackupMethod and BackupMode values into JobScheduleType, and the JobScheduleType overload turns
 * that into a resource name. The private string overload then serves the image from
 * imageHashtable, or loads and caches it. Unknown schedule types defer to ResultImages, while
 * unknown methods or modes get a blank 16x16 bitmap, and a load that throws is logged and also
 * gives a blank bitmap.
 */
using System;
using System.Collections;
using System.Drawing;

namespace WelmeVio.BA.Images
{

	#pragma warning disable
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	public class JobSchedule
	{
		#region Constructor

		static JobSchedule()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(JobSchedule));

			resourceManager = new System.Resources.ResourceManager("WelmeVio.BA.Images.JobSchedule.JobSchedule", assembly);

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(JobSchedule));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Names are case-sensitive resource keys as written: "automatic" and "copy" are lower case
		/// while "Full" is not. Some names also differ from the enum value, such as SwapMedia
		/// mapping to "ReplaceMedia".
		/// </summary>
		public static Image GetImage(JobScheduleType imageType)
		{
			switch (imageType)
			{
				case JobScheduleType.GreyAlpha:
					return GetImage("GreyAlpha");
				case JobScheduleType.Append:
					return GetImage("Append");
				case JobScheduleType.CalendarKey:
					return GetImage("CalendarKey");
				case JobScheduleType.Differential:
					return GetImage("Differential");
				case JobScheduleType.Eject:
					return GetImage("Eject_CD");
				case JobScheduleType.Full:
					return GetImage("Full");
				case JobScheduleType.Incremental:
					return GetImage("Incremental");
				case JobScheduleType.Overwrite:
					return GetImage("Overwrite");
				case JobScheduleType.SwapMedia:
					return GetImage("ReplaceMedia");
				case JobScheduleType.HideIcons:
					return GetImage("HideShowIcons");
				case JobScheduleType.Print:
					return GetImage("Print");
				case JobScheduleType.Merge:
					return GetImage("Merge");
				case JobScheduleType.Automatic:
					return GetImage("automatic");
				case JobScheduleType.Copy:
					return GetImage("copy");
				case JobScheduleType.TLog:
					return GetImage("tlog");
				case JobScheduleType.Daily:
					return GetImage("Daily");
				// Unlisted values go to ResultImages' Unknown image instead of a resource in this
				// set.
				default:
					return ResultImages.GetImage(ResultImagesType.Unknown);
			}
		}

		/// <summary>
		/// Goes through JobScheduleType so that a method and the matching schedule type share one
		/// cache entry; for example, BackupMethod.Full becomes JobScheduleType.Full and then the
		/// key "Full".
		/// </summary>
		public static Image GetImage(WelmeVio.BA.BackupSchemes.BackupMethod method)
		{
			switch(method)
			{
				case WelmeVio.BA.BackupSchemes.BackupMethod.Automatic:
					return GetImage(JobScheduleType.Automatic);
				case WelmeVio.BA.BackupSchemes.BackupMethod.Copy:
					return GetImage(JobScheduleType.Copy);
				case WelmeVio.BA.BackupSchemes.BackupMethod.Differential:
					return GetImage(JobScheduleType.Differential);
				case WelmeVio.BA.BackupSchemes.BackupMethod.Full:
					return GetImage(JobScheduleType.Full);
				case WelmeVio.BA.BackupSchemes.BackupMethod.Incremental:
					return GetImage(JobScheduleType.Incremental);
				case WelmeVio.BA.BackupSchemes.BackupMethod.TLog:
					return GetImage(JobScheduleType.TLog);
				case WelmeVio.BA.BackupSchemes.BackupMethod.Daily:
					return GetImage(JobScheduleType.Daily);
				// Unlike the JobScheduleType overload, an unmatched method gets a new blank
				// bitmap, not the ResultImages fallback.
				default:
					return new Bitmap(16,16);
			}
		}

		/// <summary>
		/// Automatic is shared with BackupMethod, so both resolve to the same cached "automatic"
		/// image.
		/// </summary>
		public static Image GetImage(WelmeVio.BA.BackupSchemes.BackupMode mode)
		{
			switch (mode)
			{
				case WelmeVio.BA.BackupSchemes.BackupMode.Append:
					return GetImage(JobScheduleType.Append);
				case WelmeVio.BA.BackupSchemes.BackupMode.Automatic:
					return GetImage(JobScheduleType.Automatic);
				case WelmeVio.BA.BackupSchemes.BackupMode.Merge:
					return GetImage(JobScheduleType.Merge);
				case WelmeVio.BA.BackupSchemes.BackupMode.Overwrite:
					return GetImage(JobScheduleType.Overwrite);
				default:
					return new Bitmap(16,16);
			}
		}

		private static Image GetImage(string imageName)
		{ 
			lock(imageHashtable)
			{
				// A hit hands every caller the same stored Image instance, not a copy.
				if(imageHashtable.ContainsKey(imageName))
				{
					return (Image) imageHashtable[imageName];
				}
			}
			try
			{
				// A null from GetObject, meaning the name is missing, is returned without caching,
				// so the same name is looked up again on the next call.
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
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning,"JobSchedule-Images", string.Format(ImageFailedText, imageName));
				return new Bitmap(16,16);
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
