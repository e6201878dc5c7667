/*
 * Maps each destination type to a named image resource at 16 or 48 pixels and loads it from one of
 * two resource sets. Loaded images are cached in a static hashtable keyed by name plus size, and
 * every cache read or write takes a lock on that table. A lookup that throws is logged and
 * answered with a blank bitmap of the requested size instead of an exception.
 */
using System;
using System.Collections;
using System.Resources;
using WelmeVio.Logging;
using System.Drawing;

namespace WelmeVio.BA.BackupDestinations.Images
{
	[Serializable()]
	public class DestinationImages
	{
		/// <summary>
		/// One resource set per image size, both created in the static constructor.
		/// </summary>
		private static ResourceManager resourceManager16;
		private static ResourceManager resourceManager48;

		static DestinationImages()
		{
			// The null initializer on the field runs before this body, so this assignment is the
			// one that stays, and the table exists before any lock on it.
			imageHashtable = new Hashtable();
			DestinationImages.resourceManager16 = new ResourceManager("WelmeVio.BA.BackupDestinations.Images.DestinationImages16.DestinationImages16", typeof(DestinationImages).Assembly);
			DestinationImages.resourceManager48 = new ResourceManager("WelmeVio.BA.BackupDestinations.Images.DestinationImages48.DestinationImages48", typeof(DestinationImages).Assembly);
		}

		private static ResourceManager GetResourceManagerBySize(int size)
		{
			// Any size other than 16 uses the 48 set; for example, size 32 loads the 48 image but
			// caches it under a key ending in 32.
			return size == 16 ? resourceManager16 : resourceManager48;
		}

		public static Image GetImage(DestinationType status, int size)
		{
			// Several types share one image, and any type not listed falls back to
			// CustomDestination.
			switch (status)
			{
				case DestinationType.File:
					return GetImage("CustomDestination", size);
				case DestinationType.HardDrivePool:
					return GetImage("hdd_dark", size);
				case DestinationType.NAS:
					return GetImage("nas_dark", size);
				case DestinationType.REVDrive:
					return GetImage("rev_dark", size);
				case DestinationType.QuikstorDrive:
					return GetImage("rdx_dark", size);
				case DestinationType.RSync:
					return GetImage("rsync_dark", size);
				case DestinationType.RSyncS3:
					return GetImage("S3_dark", size);
				case DestinationType.SingleTapeDrive:
				case DestinationType.DirectTapeDrive:
					return GetImage("tape_dark", size);
				case DestinationType.FTP:
					return GetImage("ftp_dark", size);
				case DestinationType.LocalDirectory:
				case DestinationType.SQLDirectory:
				case DestinationType.ExchangeMailboxDirectory:
					return GetImage("folder_dark", size);
				case DestinationType.SharePointDirectory:
					return GetImage("sharepoint0716", size);
				case DestinationType.FlashDrive:
					return GetImage("flash_dark", size);
				case DestinationType.ISCSI:
					return GetImage("iscsi_dark", size);
				case DestinationType.TapeDrive_Unlicensed:
					// The unlicensed image is used only at size 48; at 16, TapeDrive_Unlicensed
					// gets the plain tape_dark image under key tape_dark16.
					return (48 != size) ? GetImage("tape_dark", size) : GetImage("tape_dark_unlicensed", size);
				case DestinationType.RSync_Unlicensed:
					return (48 != size) ? GetImage("rsync_dark", size) : GetImage("rsync_dark_unlicensed", size);
				case DestinationType.RSyncS3_Unlicensed:
					return (48 != size) ? GetImage("S3_dark", size) : GetImage("S3_dark_unlicensed", size);
				case DestinationType.Cloud_AWS:
					return GetImage("Cloud_AWS", size);
				case DestinationType.Cloud_AmazonS3Compatible:
					return GetImage("Cloud_S3", size);
				case DestinationType.Cloud_Azure:
					return GetImage("Cloud_Azure", size);
				case DestinationType.Cloud_WebDAV:
					return GetImage("Cloud_WebDAV", size);


				default:
					return GetImage("CustomDestination", size);
			}
		}

		static Hashtable imageHashtable = null;
		/// <summary>
		/// The key joins name and size, so hdd_dark at 48 is cached as hdd_dark48 and kept apart
		/// from hdd_dark16.
		/// </summary>
		private static Image GetImage(string imageName, int size)
		{
			// Create an image lookup string
			string lookup = imageName + size.ToString();

			// If the image is already cached, return it.
			lock(imageHashtable)
			{
				// The lock is released before loading, so two threads can both load the same
				// image; the later write replaces the earlier one.
				if (imageHashtable.ContainsKey(lookup))
				{
					return imageHashtable[lookup] as Image;
				}
			}

			try
			{
				ResourceManager resourceManager = GetResourceManagerBySize(size);
				Image image = resourceManager.GetObject(imageName) as Image;
				// A null result is not cached, so a missing resource is looked up again on each
				// call and null goes back to the caller.
				if (image != null)
				{
					lock (imageHashtable)
					{
						imageHashtable[lookup] = image;
					}
				}
				return image;
			}
			catch
			{
				Exception ex = new ApplicationException(string.Format("Failed to load image '{0}' of size '{1}'", imageName, size));
				EventLog.LogUnhandledException("Images", "Dest0" + "1", ex);
				// The blank bitmap is not cached, so the next call for the same image tries the
				// resource set again.
				return new System.Drawing.Bitmap (size, size);			// An empty image.

			}
		}
	}
}
