/*
 * Serves menu and toolbar icons at 16, 32 and 48 pixels, each size from its own embedded resource
 * set. Each public overload fixes the size from its enum type and maps a value to a resource name.
 * The private GetImage(string, int) then picks the resource manager for that size, checks
 * imageHashtable under a key made of name plus size, and otherwise loads and caches the image.
 * Values with no mapping, and every MenuImagesType64 value, defer to ResultImages' Unknown image,
 * while a load that throws is logged and answered with a blank 16x16 bitmap.
 */
using System;
using System.Collections;
using System.Drawing;

namespace WelmeVio.BA.Images
{
	#pragma warning disable
	[Serializable()]
	[WelmeVio.Settings.SettingContext("Messages relating to image loading", "")] 
	public class MenuImages
	{
		/// <summary>
		/// Runs before the first GetImage call, so all three resource managers are set by the time
		/// GetResourceManagerBySize reads them; the static initializers for imageHashtable and
		/// ImageFailedText run even earlier.
		/// </summary>
		static MenuImages()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(MenuImages));

			// Each size reads its own resource set, so the same name, such as
			// "centralizedMonitoring2", is looked up separately in the 16 and 32 sets.
			resourceManager16 = new System.Resources.ResourceManager("WelmeVio.BA.Images.MenuImages.s16.s16", assembly);
			resourceManager32 = new System.Resources.ResourceManager("WelmeVio.BA.Images.MenuImages.s32.s32", assembly);
			resourceManager48 = new System.Resources.ResourceManager("WelmeVio.BA.Images.MenuImages.s48.s48", assembly);

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(JobSchedule));
		}


		/// <summary>
		/// Only 16, 32 and 48 have a resource set; any other size logs a warning and returns null.
		/// Its only caller, GetImage(string, int), is always passed 16, 32 or 48 by this class, so
		/// the null branch is not reached from here.
		/// </summary>
		private static System.Resources.ResourceManager GetResourceManagerBySize(int size)
		{
			if (size == 16)
				return resourceManager16;
			
			if (size == 32)
				return resourceManager32;
			
			if (size == 48)
				return resourceManager48;
			
			// This warning uses fixed text rather than ImageFailedText and does not name the
			// image.
			WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning, "Information", "failed to load image: Incorrect Size passed");
			return null;
		}


		/// <summary>
		/// The local size selects both the resource set and the cache key; for example, Calendar
		/// loads "calendar" from the 16 set and caches it as "calendar16".
		/// </summary>
		public static Image GetImage(MenuImagesType16 status)
		{            
			int size = 16;
			switch(status)
			{
				case MenuImagesType16.Calendar:
					return GetImage("calendar", size);
				case MenuImagesType16.Delete:
					return GetImage("recycle", size);
				case MenuImagesType16.Destination:
					return GetImage("destination", size);
				case MenuImagesType16.EditJob:
					return GetImage("editjob", size);
				case MenuImagesType16.Exchange:
					return GetImage("exchange", size);
				case MenuImagesType16.FilesDirs:
					return GetImage("filesnfolders", size);
				case MenuImagesType16.Help:
					return GetImage("help", size);
				case MenuImagesType16.MenuLeft:
					return GetImage("MenuLeft16", size);
				case MenuImagesType16.MenuRight:
					return GetImage("MenuRight16", size);
				case MenuImagesType16.MenuUp:
					return GetImage("MenuUp16", size);
				case MenuImagesType16.MenuDown:
					return GetImage("MenuDown16", size);
				case MenuImagesType16.Monitor:
					return GetImage("monitor", size);
				case MenuImagesType16.NewJob:
					return GetImage("newjob", size);
				case MenuImagesType16.Notifications:
					return GetImage("notifications", size);
				case MenuImagesType16.NTBackupOptions:
					return GetImage("ntbackupoptions", size);
				case MenuImagesType16.OpenFiles:
					return GetImage("openfiles", size);
				case MenuImagesType16.Overview:
					return GetImage("overview", size);
				case MenuImagesType16.Refresh:
					return GetImage("refresh", size);
				case MenuImagesType16.RunNow:
					return GetImage("runnow", size);
				case MenuImagesType16.Scheduling:
					return GetImage("schedule", size);
				case MenuImagesType16.Scripts:
					return GetImage("scripts", size);
				case MenuImagesType16.Suspend:
					return GetImage("suspend", size);
				case MenuImagesType16.Report:
					return GetImage("report", size);
				case MenuImagesType16.Activate:
					return GetImage("activate", size);
				case MenuImagesType16.Mail:
					return GetImage("mail", size);
				case MenuImagesType16.Shortcut:
					return GetImage("launcherShortcut16", size);
				case MenuImagesType16.WhiteArrow:
					return GetImage("white_arrow", size);
				case MenuImagesType16.SQLServerSelection:
					return GetImage("SQL", size);
				case MenuImagesType16.Information:
					return GetImage("about", size);
				case MenuImagesType16.Size:
					return GetImage("fit_to_size", size);
				case MenuImagesType16.Folder:
					return GetImage("folder", size);
				case MenuImagesType16.VistaImaging:
					return GetImage("VistaImaging", size);
				case MenuImagesType16.NetworkPath:
					return GetImage("harddisk_network", size);
				case MenuImagesType16.Copy:
					return GetImage("copy", size);
				case MenuImagesType16.SharePoint:
					return GetImage("sharepoint0716", size);
				case MenuImagesType16.CentralizedMonitoring:
					return GetImage("centralizedMonitoring2", size);
				case MenuImagesType16.Manual:
					return GetImage("manual", size);
				case MenuImagesType16.Windows:
					return GetImage("windows", size);
				case MenuImagesType16.CryptoSafeGuard:
					return GetImage("CryptoSafeGuard16", size);
				// Enum values with no case here fall back to ResultImages rather than to a
				// resource in these sets.
				default:
					return ResultImages.GetImage(ResultImagesType.Unknown);
			}
		}
        /// <summary>
        /// Works like the 16-pixel overload but reads the 32 set. Names here often already end in
        /// 32, and the cache key extends them again, so "proxySettings32" is stored as
        /// "proxySettings3232".
        /// </summary>
        public static Image GetImage(MenuImagesType32 status)
        {
            int size = 32;
            switch (status)
            {
                case MenuImagesType32.BroadcastList:
                    return GetImage("broadcastlist", size);
                case MenuImagesType32.EmailList:
                    return GetImage("globalemaillist", size);
                case MenuImagesType32.RecoverAssist:
                    return GetImage("RecoverAssist", size);
                case MenuImagesType32.Licensing:
                    return GetImage("licensing", size);
                case MenuImagesType32.MailServer:
                    return GetImage("mailserver", size);
                case MenuImagesType32.MappedDrives:
                    return GetImage("mappeddrives", size);
                case MenuImagesType32.Settings:
                    return GetImage("settings", size);
                case MenuImagesType32.Troubleshooting:
                    return GetImage("troubleshooting", size);
                case MenuImagesType32.UserID:
                    return GetImage("userid", size);
                case MenuImagesType32.PrinterList:
                    return GetImage("globalprinterlist", size);
                case MenuImagesType32.SQLRestore:
                    return GetImage("sqlrestore2", size);
                case MenuImagesType32.TroubleShootingTools:
                    return GetImage("troubleShootingTools", size);
                case MenuImagesType32.CentralizedMonitoring:
                    return GetImage("centralizedMonitoring2", size);
                case MenuImagesType32.ProxySettings:
                    return GetImage("proxySettings32", size);
                case MenuImagesType32.HyperVRestore:
                    return GetImage("hyperVGranularRestore", size);
                case MenuImagesType32.WindowsSettings:
                    return GetImage("winpuzzle32", size);
                case MenuImagesType32.File:
                    return GetImage("file", size);
                case MenuImagesType32.Email:
                    return GetImage("email", size);
                case MenuImagesType32.CryptoSafeGuard:
                    return GetImage("CryptoSafeGuard32", size);
                case MenuImagesType32.CloudSettings:
                    return GetImage("CloudSettings32", size);
                default:
                    return ResultImages.GetImage(ResultImagesType.Unknown);
            }
        }

		/// <summary>
		/// Mostly gray variants are loaded here; LazarusSelected and LazarusDisabled each pick
		/// their own resource name, separate from Lazarus.
		/// </summary>
		public static Image GetImage(MenuImagesType48 status) 
		{
			int size = 48;
			switch(status)
			{
				case MenuImagesType48.SystemProtection:
					return GetImage("SystemProtectionGray48", size);
				case MenuImagesType48.LegacySystemProtection:
					return GetImage("NTBackupGray48", size);
				case MenuImagesType48.FileProtection:
					return GetImage("FileProtectionGray48", size);
				case MenuImagesType48.ExchangeProtection:
					return GetImage("ExchangeProtectionGray48", size);
				case MenuImagesType48.SQLProtection:
					return GetImage("SQLProtectionGray48", size);
				case MenuImagesType48.ZipArchiving:
					return GetImage("ZipArchivingGray48", size);
				case MenuImagesType48.RSync:
					return GetImage("Rsync48", size);
                case MenuImagesType48.Lazarus:
				    return GetImage("LazarusGray48", size);
				case MenuImagesType48.LazarusSelected:
					return GetImage("LazarusSelected48", size);
				case MenuImagesType48.LazarusDisabled:
					return GetImage("LazarusLightGray48", size);
				case MenuImagesType48.CloudBackup:
					return GetImage("CloudBackup48Gray", size);
				case MenuImagesType48.CryptoSafeGuard:
					return GetImage("CryptoSafeGuard48", size);
				default:
					return ResultImages.GetImage(ResultImagesType.Unknown);
			}
		}
        /// <summary>
        /// There is no 64-pixel resource set, so every value returns ResultImages' Unknown image.
        /// </summary>
        public static Image GetImage(MenuImagesType64 status)
        {
            return ResultImages.GetImage(ResultImagesType.Unknown);
        }

		// Retreive the images from the Hashlist dictionary
		private static Image GetImage(string imageName, int size)
		{
            System.Resources.ResourceManager resourceManager = GetResourceManagerBySize(size);
			// Appending the size keeps the three sets apart in the one shared table:
			// "centralizedMonitoring2" becomes "centralizedMonitoring216" at 16 and
			// "centralizedMonitoring232" at 32.
			string imageInHash = imageName + size.ToString();

			lock(imageHashtable)
			{
				if(imageHashtable.ContainsKey(imageInHash))
				{
					return (Image) imageHashtable[imageInHash];
				}
			}
			try
			{
				// GetObject is given the plain name, not the size-suffixed key, because the size
				// is already chosen by the resource set.
				Image image = resourceManager.GetObject(imageName) as Image;
				if(image != null)
				{
					// Only non-null images are stored, so a name missing from its set returns null
					// and is fetched again on each call.
					imageHashtable.Add(imageInHash, image);
				}
				return image;
			}
			catch(Exception)
			{
				//this is only related to the resource however, not the hashtable
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning, "MenuImages", string.Format(ImageFailedText, imageName));
				// The fallback is 16x16 whatever size was asked for, and it is not cached.
				return new Bitmap(16,16);
			}
		}

		[WelmeVio.Globalization.LocalizedSetting()]
		[WelmeVio.Globalization.LocalizedSettingVerification(1)]
		private static string ImageFailedText		= "Failed to load image {0}";

		/// <summary>
		/// One table is shared by all three sizes, which is why GetImage(string, int) builds
		/// name-plus-size keys.
		/// </summary>
		[WelmeVio.Settings.NonSetting]
		private static Hashtable imageHashtable	  = new Hashtable();//only load each Image once

		/// <summary>
		/// resourceManager16, resourceManager32 and resourceManager48 are handed out by
		/// GetResourceManagerBySize for the matching size.
		/// </summary>
		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager16;

		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager32;

		[WelmeVio.Settings.NonSetting]
		private static System.Resources.ResourceManager resourceManager48;
	}
}
