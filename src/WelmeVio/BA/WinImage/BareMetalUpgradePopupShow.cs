/*
 * Stores, as a user-scoped setting, whether the bare-metal upgrade popup has been answered, and
 * can show that popup for a set of upgrade details. Setting UpgradeCompleted saves the settings at
 * once.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using WelmeVio.BA.WinImage.Controls;
using WelmeVio.Settings;

namespace WelmeVio.BA.WinImage
{
	[Serializable]
	[ClassSetting(ClassSectionType.User)]
	internal class BareMetalUpgradePopupShow : SettingsBase
	{
		[Setting]
		private bool upgradeCompleted = false;
		public bool UpgradeCompleted
		{
			get { return upgradeCompleted; }
			set { upgradeCompleted = value; SaveSettings(); }
		}

		public BareMetalUpgradePopupShow()
		{
		}

		public BareMetalUpgradePopupShow(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		private DialogResult AskUser(IBareMetalUpgradeDetails[] details)
		{
			if (details == null || details.Length < 1)
			{
				return DialogResult.None;
			}

			using (var upgradeWindow = new BareMetalUpgradePopup(details))
			{
				DialogResult retVal = upgradeWindow.ShowDialog();

				// Yes or No counts as answered. Any other result, such as Cancel, clears the flag
				// so it reads false.
				if (retVal == DialogResult.Yes || retVal == DialogResult.No)
				{
					this.UpgradeCompleted = true;
				}
				else
				{
					this.UpgradeCompleted = false;
				}

				return retVal;
			}
		}
	}
}
