/*
 * Exposure kinds with fixed explicit values; zero means NoExposure.
 */
namespace WelmeVio.VSSInterop {
	public enum ExposureType {
		NoExposure = 0,
		DriveLetter = 1,
		MountPoint = 2,
		RemoteShare = 3,
		DosDev = 4
	}
}
