/*
 * Wraps one VHD mount and the single volume it exposes; MountVhd must run before MountedPath holds
 * a value, and Unmount releases both.
 */
using MountToolLib;

namespace WelmeVio.BA.CloudCity.Restore {
		/// <summary>
	/// This class will mount a Vhd if necessary and then mount a volume from it.
	/// </summary>
	class ReconstructedVhdMount {
		private IVHDMountableCreator vhdMountable;
		private IMountable mountedVolume;

		private string SourcePath { get; set; }

		private IVHDMountableCreator VhdMountable {
			get {
				// Created on first use, so even a first call to Unmount creates the mountable.
				return vhdMountable ?? (vhdMountable = MountToolConfiguration.CreateVHDMountable( null ));
			}
		}
		/// <summary>
		/// Returns without doing anything unless both the VHD and the volume are mounted; the
		/// volume is released before the VHD.
		/// </summary>
		public void Unmount() {
			if (!VhdMountable.IsMounted) return;
			if (!(mountedVolume?.IsMounted ?? false)) return;

			mountedVolume.Unmount( true );
			VhdMountable.Unmount( true );
			mountedVolume = null;
		}

		public void MountVhd(string vhdPath, string exposePath) {
			// A second call while the VHD is mounted is ignored, even with a different path.
			if (VhdMountable.IsMounted) return;

			SourcePath = vhdPath;
			VhdMountable.MountViaDifferencingVhd = false;
			VhdMountable.SourcePath = SourcePath;
			VhdMountable.Mount( false, false );

			var volumes = VhdMountable.GetMountableVolumes();
			// Only the first volume is exposed; if the VHD has none, it stays mounted and
			// MountedPath stays null.
			if (volumes.Length > 0) {
				var mountableVolume = volumes[0];
				mountedVolume = mountableVolume;
				mountedVolume.ExposedPath = exposePath;
				mountedVolume.Mount( false, false );
			}
		}

		public string MountedPath { get { return mountedVolume?.ExposedPath; } }
	}
}
