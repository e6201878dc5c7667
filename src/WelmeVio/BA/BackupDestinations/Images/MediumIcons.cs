/*
 * Writes one of four embedded icon resources, chosen by medium kind, to a file on disk.
 */
using System;
using System.Resources;
using System.IO;
using WelmeVio.Logging;

using System.Reflection;

namespace WelmeVio.BA.BackupDestinations.Images
{
	[Serializable()]
	public class MediumIcons
	{

		public enum MediumIconType
		{
			Tape,
			HDD,
			Disc,
			Server
		}


		


		
		private static ResourceManager resourceManager;

		static MediumIcons()
		{
			resourceManager = new ResourceManager("WelmeVio.BA.BackupDestinations.Images.MediumIcons.MediumIcons", typeof(MediumIcons).Assembly);
		}

		public static void SaveIcoFile(string filename, MediumIconType mediumType)
		{
			string resourceName = null;
			// Each enum value maps to the name of an embedded icon resource.
			switch (mediumType)
			{
				case MediumIconType.Disc:
					resourceName = "BADisc.ico";
					break;
				case MediumIconType.HDD:
					resourceName = "BAHDD.ico";
					break;
				case MediumIconType.Server:
					resourceName = "BAServer.ico";
					break;
				case MediumIconType.Tape:
					resourceName = "BATape.ico";
					break;
			}
			// FileMode.Create creates the file or truncates an existing one before writing.
			FileStream f = new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			// The resource is read as raw bytes and written unchanged.
			byte[] fileBytes = (byte[])resourceManager.GetObject(resourceName);
			f.Write(fileBytes, 0, fileBytes.Length);
			f.Close();
		}
	}
}
