using System.Drawing;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupEngines.Properties
{
	/// <summary>
	/// The engines' own images, as their screens name them. Partial, so that other folders'
	/// resources can join the same class.
	/// </summary>
	internal partial class Resources
	{
		/// <summary>
		/// The small warning sign beside a setting that needs care: the program's warning image.
		/// </summary>
		internal static Image small_warning
		{
			get { return ResultImages.GetImage(ResultImagesType.MinorWarning); }
		}
	}
}
