using System.Drawing;

namespace WelmeVio.Properties
{
	/// <summary>
	/// The library's own images, as the forms components name them. The art itself is not in
	/// the tree, so each image is a blank (transparent) one of the size the screens lay out
	/// for it. Partial, so that other folders' resources can join the same class.
	/// </summary>
	internal partial class Resources
	{
		private static Bitmap help22Image;
		private static Bitmap wizardStepCurrentBkg;

		/// <summary>
		/// The help icon of the wizard header, 22 by 22.
		/// </summary>
		internal static Bitmap help22
		{
			get { return help22Image ?? (help22Image = new Bitmap(22, 22)); }
		}

		/// <summary>
		/// The background of the current step's entry in the wizard's side list, 205 by 35.
		/// </summary>
		internal static Bitmap WizardStep_CurrentBkg
		{
			get { return wizardStepCurrentBkg ?? (wizardStepCurrentBkg = new Bitmap(205, 35)); }
		}
	}
}
