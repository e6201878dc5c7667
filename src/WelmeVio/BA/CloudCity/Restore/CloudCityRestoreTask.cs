/*
 * Restore task whose "original to" description shows the alternate target path during a
 * reconstruction restore.
 */
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.Restore.RestoreDestination;

namespace WelmeVio.BA.CloudCity.Restore {
	public class CloudCityRestoreTask : PathBasedRestoreTask {
		public CloudCityRestoreTask(Path path, bool isDirectory, PathBasedRestorer restorer)
			: base( path, isDirectory, restorer) {
		}

		public override void UpdateOriginalToDescription( Restorer restorer ) {
			var recon = restorer as PathBasedRestorer;
			// Only a reconstruction restore to a specific path with an alternate path set uses
			// that path; every other case keeps the base description.
			if (recon != null && recon.IsReconstruction) {
				var reconPath = (recon.RestoreDestination as SpecificPathRestoreDestination)?.AlternatePath;
				if (reconPath == null) {
					base.UpdateOriginalToDescription( restorer );
					return;
				} else {
					originalToDescription = reconPath.NormalPath;
				}
			} else {
				base.UpdateOriginalToDescription( restorer );
			}
		}
	}
}
