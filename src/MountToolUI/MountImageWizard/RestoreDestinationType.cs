/*
 * The two ways the wizard can deliver selected volumes, each tagged with a description text.
 */
using WelmeVio.Globalization;

namespace MountToolUI.MountImageWizard {
	[LocalizedSetting]
	public enum RestoreDestinationType {

		[Description("Mount selected volumes to drive letter")]
		MountVHD,

		[Description("Export selected volumes as vhd files")]
		CopyVHDFileToPath
	}
}
