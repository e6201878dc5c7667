using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Resources;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace SQLRestore.Images
{
	///<summary>
	///Contains the images used for displaying the various result states on wizard steps where an action is performed.
	///This class caches the images it loads to improve performance and decreasing memory consumption.
	///</summary>
	[SettingContext("Messages relating to image loading", "")]
	public class ResultImages
	{
		//Field
		private static ResourceManager resourceManager;
		private static Hashtable imageHashtable;
		
		//Constructors
		///<summary>
		///Initializes the <see cref="SQLRestore.Images.ResultImages" /> class.
		///</summary>
		static ResultImages()
		{
			imageHashtable = new Hashtable();
			resourceManager = new ResourceManager("SQLRestore.Images.ResultImages16.ResultImages16", typeof(ResultImages).Assembly);
			LocalizedSettings.Load(typeof(ResultImages));
		}

		//Methods
		///<summary>
		///Gets the image associated with the specified <see cref="ResultType" />.
		///</summary>
		///<param name="result">The <see cref="ResultType" /> to obtain the representative image.</param>
		///<returns>A <see cref="Image" /> representing the specified <see cref="ResultType" />.</returns>
		public static Image GetImage(ResultType result)
		{
			switch (result)
			{
				case ResultType.Success :	
					return GetImage("check");
				case ResultType.Failure :
					return GetImage("delete");
				case ResultType.Warning :
					return GetImage("warning16");
				case ResultType.Information :
					return GetImage("information");
				case ResultType.Forbidden:
					return GetImage("forbidden");
				case ResultType.SQL:
					return GetImage("SQL");
				case ResultType.SQLRestore:
					return GetImage("sqlrestore2");
                case ResultType.MinorWarning:
                    return GetImage("warningGreen16");
				default :
					return new Bitmap(16,16); //return a blank image if we couldn't find what our enum is set to :)
			}
		}

		///<summary>
		///Gets the image associated with the specified image name from the <see cref="ResourceManager" />.
		///</summary>
		///<param name="imageName">The name of the <see cref="Image" /> in the <see cref="ResourceManager" />.</param>
		///<returns>An <see cref="Image" />.</returns>
		private static Image GetImage(string imageName)
		{
			lock (imageHashtable)
			{
				if (imageHashtable.ContainsKey(imageName))
				{
					return (Image)imageHashtable[imageName];
				}
			}
			try
			{
				Image tempImage = resourceManager.GetObject(imageName) as Image;

				if (tempImage != null)
				{
					imageHashtable.Add(imageName, tempImage);
				}
				return tempImage;
			}
			catch(Exception)
			{
				return new Bitmap(16,16);//return a blank image if the image could not be loaded
			}
		}
	}
}
