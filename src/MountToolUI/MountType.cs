/*
 * Three kinds of mount source; SingleVHD is zero and therefore the enum's default value.
 */
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.BA.Core;

using MountToolLib;

using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace MountToolUI {
	public enum MountType {

		SingleVHD,
		ImageBackup,
		HyperVImage
	}
}
