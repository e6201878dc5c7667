/*
 * Two enums number media images from 0; rev is 4 here but 1 in MediaImagesType32.
 */
namespace WelmeVio.BA.Images {
	public enum MediaImagesType {
		dash,
		document,
		tape,
		hardDrive,
		rev,
		dvd,
		dvdrw,
		QuikStor,
		GoVault,
		FlashDrive
	}

	public enum MediaImagesType32 {
		harddisk,
		rev,
		QuikStor,
		FlashDrive
	}
}
